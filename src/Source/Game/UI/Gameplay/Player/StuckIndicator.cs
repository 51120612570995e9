namespace Source.Game.UI.Gameplay.Player
{
    using Source.Core.Util;
    using SBM;
    using SBM.DependencyInjection;
    using SBM.Tickers;
    using UnityEngine;

    /// <summary>
    /// StuckIndicator is a UI element that displays the user that they are currently stuck and need to free themselves.
    /// </summary>
    public sealed class StuckIndicator : SBMBehaviour, IInitialize, ITickable
    {
        /// <summary>
        /// Reference to arrow sprite renderer
        /// </summary>
        [SerializeField]
        private SpriteRenderer _arrow;

        /// <summary>
        /// Reference to find custom colours
        /// </summary>
        [SerializeField]
        private CustomColors _customColours;

        /// <summary>
        /// Fadeduration, between alpha 0 and 1. Used for animation between the two.
        /// </summary>
        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float _fadeDuration = 0.1f;

        /// <summary>
        /// Whether or not we are visible at the moment
        /// </summary>
        private bool _visible;

        /// <summary>
        /// _runningtime of the animation
        /// </summary>
        private float _runningTime;

        /// <summary>
        /// Cached yellow colour
        /// </summary>
        private Color _color;

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public void Initialize()
        {
            if (_arrow == null)
            {
                LogError("Arrow reference not set! GameObject: {0}", name);
            }

            if (_customColours != null)
            {
                _color = _customColours.Yellow;
            }
            else
            {
                LogError("Custom colours reference not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Tick this instance. Updates the visual state according to the fade time and visibility.
        /// </summary>
        public void Tick()
        {
            if (_visible)
            {
                // Fmod repeats between 0 and fadeduration, scale that to 0-2, and switch alpha when going over 1.
                var fmod = (_runningTime / _fadeDuration) % 2.0f;
                var alpha = fmod > 1.0f ? 1.0f : 0.0f;

                _color.a = alpha;
                _arrow.color = _color;

                _runningTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Show the specified indicator.
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        public void Show(bool show = true)
        {
            _color.a = 0;
            _arrow.enabled = show;
            _arrow.color = _color;
            _visible = show;
            _runningTime = 0.0f;
        }
    }
}
