/*
 * Drives a point light through a short color and intensity tween. ShowLight starts both tweens
 * from the start values toward the end color and the maximum intensity. While both tweens run,
 * Update copies their values onto _light each frame. Once they finish, the light is either cut off
 * at once (automatic hiding) or left at its last values. With automatic hiding off, a later
 * HideLight call tweens the light down to black and zero intensity.
 */
using Source.Core.Tweens;
using UnityEngine;

namespace Source.Game.Graphics
{
    /// <summary>
    /// A class that animates between a start and end point light color
    /// </summary>
    public class AnimatedPointLight : SBMLight
    {
        [SerializeField]
        protected float _startIntensity;
        [SerializeField]
        protected Color _startColor = Color.yellow;
        [SerializeField]
        protected Color _endColor = Color.white;
        [SerializeField]
        protected float _blendTime = 0.06f;
        [SerializeField]
        protected float _maxIntensity = 9.0f;
        [SerializeField]
        private EasingTypes _easingType = EasingTypes.LinearIn;

        /// <summary>
        /// True while Update should apply the tweens or settle the light. It is cleared when the
        /// light is switched off or both tweens have stopped.
        /// </summary>
        protected bool _blending;
        protected ITween<Color> _colorTweener;
        protected ITween<float> _intensityTweener;
        private bool _hideAutomatically;

        public Color EndColor { get { return _endColor; } set { _endColor = value; } }

        /// <summary>
        /// Keep reference to point light component and setup tweens
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _colorTweener = new ColorTweener();
            _intensityTweener = new FloatTweener();
        }

        /// <summary>
        /// Update point light blending between colors
        /// </summary>
        protected virtual void Update()
        {
            if (_blending)
            {
                // Values are applied before the tweens advance, so each frame shows the value
                // computed by the previous Update call.
                if (_colorTweener.State == TweenState.Running && _intensityTweener.State == TweenState.Running)
                {
                    _light.color = _colorTweener.Value;
                    _light.intensity = _intensityTweener.Value;

                    _colorTweener.Update();
                    _intensityTweener.Update();
                }
                else if (_hideAutomatically)
                {
                    // A finished show with automatic hiding ends instantly instead of fading out.
                    HideLight();
                }
                else if (_colorTweener.State != TweenState.Running && _intensityTweener.State != TweenState.Running)
                {
                    _blending = false;
                }
            }
        }

        /// <summary>
        /// Activate animation
        /// </summary>
        public virtual void ShowLight(bool hideAutomatically = true)
        {
            _intensityTweener.Start(_startIntensity, _maxIntensity, _easingType, _blendTime);
            _colorTweener.Start(_startColor, _endColor, _easingType, _blendTime);
            _blending = true;
            _hideAutomatically = hideAutomatically;
        }

        /// <summary>
        /// Hide the current light
        /// </summary>
        public virtual void HideLight()
        {
            // With automatic hiding the light is switched off immediately. Otherwise both tweens
            // restart from the current values toward zero and black, and Update plays the fade.
            if (_hideAutomatically)
            {
                _light.intensity = 0f;
                _blending = false;
            }
            else
            {
                _intensityTweener.Start(_light.intensity, 0f, _easingType, _blendTime);
                _colorTweener.Start(_colorTweener.Value, Color.black, _easingType, _blendTime);
                _blending = true;
            }
        }
    }
}
