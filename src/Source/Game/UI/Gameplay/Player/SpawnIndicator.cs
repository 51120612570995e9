/*
 * Shows an arrow that fades in from clear to a custom yellow. Show resets the colour and starts
 * the injected colour tween. Tick advances the tween while it runs and copies its value to the
 * arrow. Initialize only logs missing references, and OnDestroy stops a running tween before
 * dropping it.
 */
using Source.Core.Tweens;
using Source.Core.Util;
using NorviRio.Core;
using System;
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class SpawnIndicator : SBMBehaviour, IInitialize, ITickable
    {
        ITween<Color>	_fadeTween;

        [SerializeField] SpriteRenderer _arrow;
        [SerializeField] CustomColors   _customColours;

        [Inject]
        public ITween<Color> FadeTween
        {
            get { return _fadeTween; }
            set { _fadeTween = value; }
        }

        /// <summary>
        /// The fade length, passed straight to the tween and limited to 0 to 1 in the inspector.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField] float _fadeDuration = 0.1f;
        [SerializeField] EasingTypes _fadeEase = EasingTypes.CubicOut;

        public void Initialize()
        {
            if (_arrow == null)
            {
                LogError("Arrow reference not set! GameObject: {0}", name);
            }

            if (_customColours == null)
            {
                LogError("Custom colours reference not set! GameObject: {0}", name);
            }

            if(_fadeTween == null)
            {
                LogError("Fade tween not found!");
            }
        }

        public void Tick()
        {
            if (_fadeTween.State == TweenState.Running)
            {
                _fadeTween.Update();

                _arrow.color = _fadeTween.Value;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
         
            if(_fadeTween.State == TweenState.Running)
            {
                _fadeTween.Stop();
            }

            _fadeTween = null;
        }

        /// <summary>
        /// Even Show(false) starts the fade, so the tween keeps updating the colour while the
        /// renderer is disabled.
        /// </summary>
        public void Show(bool show = true)
        {
            _arrow.enabled = show;
            _arrow.color = UnityEngine.Color.clear;
            _fadeTween.Start(UnityEngine.Color.clear, _customColours.Yellow, _fadeEase, _fadeDuration);
        }
    }
}
