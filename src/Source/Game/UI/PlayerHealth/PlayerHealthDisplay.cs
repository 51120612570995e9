/*
 * Shows or hides a list of health images, either at once or through a per-frame fade coroutine
 * kept in _sbmRoutine. Hide, Show and Reset each stop a running fade first, so the latest call
 * wins. An instant hide disables the images; an instant show, SetAlpha and each fade frame
 * re-enable them and write alpha into their color.
 */
namespace Source.Game.UI.PlayerHealth
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using SBM;
    using SBM.Logging;

    public sealed class PlayerHealthDisplay : SBMBehaviour, IPlayerHealthDisplay
    {
        #region Private Members

        /// <summary>
        /// The running fade, if any, is stopped in OnDestroy and before each new Hide, Show or
        /// Reset.
        /// </summary>
        private SBMCoroutine _sbmRoutine = null;

        /// <summary>
        /// A reused white color whose alpha SetAlpha overwrites before assigning it to each image.
        /// </summary>
        private Color _cachedColor;

        [SerializeField]
        private List<Image> _images = null;

        #endregion

        protected override void Awake()
        {
            base.Awake();

            if (_images is null || _images.Count == 0)
            {
                _logger.LogError("Image Collection for health displays is null.");
            }

            // Initialize
            _cachedColor = Color.white;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_sbmRoutine != null && _sbmRoutine.IsRunning)
            {
                _sbmRoutine.Stop();
            }

            _sbmRoutine = null;
        }

        #region IPlayerHealthDisplay Members

        public void Hide(bool tween)
        {
            if (_sbmRoutine != null && _sbmRoutine.IsRunning)
            {
                _sbmRoutine.Stop();
            }

            // With tween, fading to 0 leaves the images enabled at zero alpha instead of disabling
            // them.
            if (tween)
            {
                _sbmRoutine = SBMStartCoroutine(FadeRoutine(0));
            }
            else
            {
                if (_images != null && _images.Count > 0)
                {
                    for (int i = 0; i < _images.Count; i++)
                    {
                        var image = _images[i];
                        if (image != null)
                        {
                            image.enabled = false;
                        }
                    }
                }
            }
        }

        public void Show(bool tween)
        {
            if (_sbmRoutine != null && _sbmRoutine.IsRunning)
            {
                _sbmRoutine.Stop();
            }

            if (tween)
            {
                _sbmRoutine = SBMStartCoroutine(FadeRoutine(1));
            }
            else
            {
                // An instant show goes through SetAlpha, which also re-enables images that an
                // instant Hide disabled.
                if (_images != null && _images.Count > 0)
                {
                    SetAlpha(1);
                }
            }
        }

        public void SetAlpha(float alpha)
        {
            if (_images != null && _images.Count > 0)
            {
                for (int i = 0; i < _images.Count; i++)
                {
                    var image = _images[i];
                    _cachedColor.a = alpha;

                    if (!ReferenceEquals(image, null))
                    {
                        image.enabled = true;
                        image.color = _cachedColor;
                    }
                }
            }
        }

        /// <summary>
        /// Stops any fade and sets every image's color to opaque white, without changing whether it
        /// is enabled.
        /// </summary>
        public void Reset()
        {
            if (_sbmRoutine != null && _sbmRoutine.IsRunning)
            {
                _sbmRoutine.Stop();
            }

            if (_images != null && _images.Count > 0)
            {
                for (int i = 0; i < _images.Count; i++)
                {
                    var image = _images[i];
                    if (!ReferenceEquals(image, null))
                    {
                        image.color = Color.white;
                    }
                }
            }
        }
        #endregion

        private IEnumerator FadeRoutine(float targetAlpha)
        {
            float currentAlpha = 0;
            float timer = 0;
            float fadeDuration = 2;
            Color currentColor = Color.white;
            // The fade always starts from the opposite extreme, not from the images' current
            // alpha: a target of 0 starts at 1, and any other target starts at 0.
            float destinationAlpha = targetAlpha == 0 ? 1 : 0;

            currentAlpha = destinationAlpha;

            if (_images != null && _images.Count > 0)
            {
                // Mathf.Lerp clamps its t to 1, so once timer reaches fadeDuration the alpha
                // equals targetAlpha exactly and the loop ends after that frame.
                while (currentAlpha != targetAlpha)
                {
                    currentAlpha = Mathf.Lerp(destinationAlpha, targetAlpha, timer / fadeDuration);
                    // The timer advances at twice real time, so the 2-unit fadeDuration lasts
                    // about one second. For example, after 0.5 s t is 0.5, and a fade to 0 is at
                    // alpha 0.5.
                    timer += Time.deltaTime * 2;

                    for (int i = 0; i < _images.Count; i++)
                    {
                        var image = _images[i];

                        if (!ReferenceEquals(image, null))
                        {
                            image.enabled = true;
                            currentColor = image.color;
                            currentColor.a = currentAlpha;
                            image.color = currentColor;
                        }
                    }

                    yield return null;
                }
            }
        }
    }
}
