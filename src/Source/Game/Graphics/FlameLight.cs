using Source.Core.Tweens;
using UnityEngine;

namespace Source.Game.Graphics
{
    /// <summary>
    /// A flickering point light for flames.
    /// Enter, Flickering, Exit
    /// </summary>
    public class FlameLight : AnimatedPointLight
    {
        /// <summary>
        /// Awake starts in Off. Exit is never left, and the light stays there with blending off
        /// once the exit tween ends.
        /// </summary>
        private enum FlameLightState
        {
            Enter,
            Exit,
            Flickering,
            Off
        }

        private const float FlickerAmplitude = 0.75f;

        private const float FlickerSpeed = 1.5f;

        /// <summary>
        /// Current state of the flame light
        /// </summary>
        private FlameLightState _flameLightCurrentState;

        /// <summary>
        /// Keeps track of how much time has passed since the flicker starts
        /// </summary>
        private float _flickerElapsedTime;

        /// <summary>
        /// Keep reference to point light component and setup tweens, 
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _flameLightCurrentState = FlameLightState.Off;
        }

        /// <summary>
        /// Update state entering, exiting and flickering
        /// </summary>
        protected override void Update()
        {
            switch (_flameLightCurrentState)
            {
                case FlameLightState.Enter:
                    {
                        base.Update();

                        // Re-checked in case base.Update changed the state, since HideLight sets
                        // Exit. A hide is then not overwritten by Flickering.
                        if (_flameLightCurrentState == FlameLightState.Enter && _colorTweener.State != TweenState.Running)
                        {
                            _flameLightCurrentState = FlameLightState.Flickering;
                        }

                        break;
                    }

                case FlameLightState.Exit:
                    {
                        base.Update();

                        if (_colorTweener.State != TweenState.Running)
                        {
                            _blending = false;
                        }

                        break;
                    }

                case FlameLightState.Flickering:
                    {
                        // Intensity drifts by a random step scaled by sin of elapsed time. At 1.5
                        // rad, sin is about 1.0, so the step can reach ±0.75.
                        _light.intensity += Mathf.Sin(_flickerElapsedTime) * Random.Range(-FlickerAmplitude, FlickerAmplitude);
                        // The drift accumulates across frames, so the clamp keeps intensity in the
                        // range 0 to _maxIntensity.
                        _light.intensity = Mathf.Clamp(_light.intensity, 0f, _maxIntensity);
                        // Never reset, so re-entering Flickering carries on from the previous sine
                        // phase.
                        _flickerElapsedTime += Time.deltaTime * FlickerSpeed;
                        break;
                    }
            }
        }

        /// <summary>
        /// Override. Enter state and activate animation
        /// </summary>
        public override void ShowLight(bool hideAutomatically = true)
        {
            base.ShowLight(hideAutomatically);
            _flameLightCurrentState = FlameLightState.Enter;
        }

        /// <summary>
        /// Override. Exit state and hide light
        /// </summary>
        public override void HideLight()
        {
            _flameLightCurrentState = FlameLightState.Exit;
            base.HideLight();
        }
    }
}
