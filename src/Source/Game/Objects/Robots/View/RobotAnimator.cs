/*
 * Sets the robot Animator's "Angle" float from the actor angle signal. The constructor subscribes
 * to the signal and logs an error when it is missing, and Dispose unsubscribes. Pause and shot
 * hooks are empty, so only the angle and the enabled state of the animator are driven here.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.Util;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Source.Game.Objects.Robots.View
{
    public class RobotAnimator : IActorAnimator, IDisposable
    {
        private ISBMLog _logger;

        private Animator _animator;
        private ActorAngleChangedSignal _actorAngleChanged;

        /// <summary>
        /// The parameter name is hashed once for all instances, so each update can call SetFloat
        /// without a string lookup.
        /// </summary>
        private static readonly int AngleParameter = Animator.StringToHash("Angle");

        public RobotAnimator(ISBMLog logger, Animator animator, ActorAngleChangedSignal actorAngleChangedSignal)
        {
            _logger = logger;
            _animator = animator;
            _actorAngleChanged = actorAngleChangedSignal;

            if (_actorAngleChanged != null)
            {
                _actorAngleChanged.Event += OnActorAngleChanged;
            }
            else
            {
                _logger.LogError("Actor angle changed signal not injected");
            }
        }

        /// <summary>
        /// Must be called to detach the handler, or the signal keeps referencing this animator.
        /// </summary>
        public void Dispose()
        {
            if (_actorAngleChanged != null)
            {
                _actorAngleChanged.Event -= OnActorAngleChanged;
            }
        }

        /// <inheritdoc />
        public void PauseAnimation()
        { }

        /// <inheritdoc />
        public void ShotFired()
        { }

        /// <inheritdoc />
        public void ToggleAnimator(bool enabled)
        {
            _animator.enabled = enabled;
        }

        private void OnActorAngleChanged(float angle)
        {
            // Updates are dropped while the animator is inactive or disabled, for example after
            // ToggleAnimator(false).
            if (_animator.isActiveAndEnabled)
            {
                _animator.SetFloat(AngleParameter, angle);
            }
        }
    }
}
