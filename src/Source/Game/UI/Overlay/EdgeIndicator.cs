/*
 * Draws one pooled screen-edge marker from two sprite renderers: _image is a pointer that
 * UpdateIndicator rotates toward the target, and _deviceImage is an icon held at world rotation
 * identity. A controller spawns it and sets its sprites, colors and visibility each frame, and can
 * call Blink or FadeOut. Each of those restarts its own coroutine rather than stacking a second
 * one. Release returns every visible property to a neutral state so a reused instance carries
 * nothing over.
 */
using System.Collections;
using UnityEngine;
using SBM;
using SBM.DependencyInjection.Factories;
using Source.Core.Util;

namespace Source.Game.UI.Overlay
{
    public sealed class EdgeIndicator : MonoPoolable
    {
        /* Inspector */

        [SerializeField] private SpriteRenderer _image;
        [SerializeField] private SpriteRenderer _deviceImage;

        /* Internal Fields */
        private Vector3 _indicatorRotation;
        /// <summary>
        /// Handles to the running blink and fade routines; each is stopped before being replaced,
        /// and IsFading reads the fade handle.
        /// </summary>
        private SBMCoroutine _blinkRoutine;
        private SBMCoroutine _fadeRoutine;

        /* Unity Lifecycle */

        protected override void Awake()
        {
            base.Awake();

            // Missing references are only logged; the Set and Toggle methods check for null, so a
            // missing renderer is skipped rather than throwing.
            if (_image == null)
            {
                LogError("Indicator image reference is not set {0}", name);
            }

            if (_deviceImage == null)
            {
                LogError("Device image reference is not set {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Make sure to stop our coroutines
            if (_blinkRoutine != null && _blinkRoutine.IsRunning)
            {
                _blinkRoutine.Stop();
            }

            if (_fadeRoutine != null && _fadeRoutine.IsRunning)
            {
                _fadeRoutine.Stop();
            }

            _fadeRoutine = null;
            _blinkRoutine = null;
        }

        /* Factory Callback Methods */

        public override void Create()
        {
            base.Create();
        }

        /// <summary>
        /// Stops both routines, clears rotation and scale, restores white colors and hides both
        /// images, so the next spawn starts blank even if this one was despawned mid-blink or
        /// mid-fade.
        /// </summary>
        public override void Release()
        {
            base.Release();

            if (_blinkRoutine != null && _blinkRoutine.IsRunning)
            {
                _blinkRoutine.Stop();
            }

            if (_fadeRoutine != null && _fadeRoutine.IsRunning)
            {
                _fadeRoutine.Stop();
            }

            if (_transform != null)
            {
                _transform.localRotation = Quaternion.identity;
            }

            if (_deviceImage != null)
            {
                _deviceImage.color = Color.white;
            }

            _transform.localScale = Vector3.one;
            ToggleRotatingImage(false);
            ToggleFixedImage(false);
            SetRotatingImageColor(Color.white);
        }

        /* Methods */

        public void ToggleRotatingImage(bool enable)
        {
            if (_image != null)
            {
                _image.enabled = enable;
            }
        }

        public void SetRotatingImageColor(Color color)
        {
            if (_image != null)
            {
                _image.color = color;
            }
        }

        public void SetFixedImage(Sprite sprite)
        {
            if (_deviceImage != null)
            {
                _deviceImage.sprite = sprite;
                // Resetting to opaque white also undoes any alpha that FadeOutRoutine left on this
                // renderer.
                _deviceImage.color = Color.white;
            }
        }

        public void ToggleFixedImage(bool enable)
        {
            if (_deviceImage != null)
            {
                _deviceImage.enabled = enable;
            }
        }

        public void SetRotatingImage(Sprite sprite)
        {
            if (_image != null)
            {
                _image.sprite = sprite;
            }
        }

        public void Blink()
        {
            // Does nothing while the object is inactive or disabled; otherwise a running blink is
            // stopped first so only one routine writes _image.color.
            if (isActiveAndEnabled)
            {
                if (_blinkRoutine != null && _blinkRoutine.IsRunning)
                {
                    _blinkRoutine.Stop();
                }
                _blinkRoutine = SBMStartCoroutine(BlinkRoutine());
            }
        }

        public void FadeOut()
        {
            if (isActiveAndEnabled)
            {
                if (_fadeRoutine != null && _fadeRoutine.IsRunning)
                {
                    _fadeRoutine.Stop();
                }
                _fadeRoutine = SBMStartCoroutine(FadeOutRoutine());
            }
        }

        public bool IsFading()
        {
            return _fadeRoutine != null && _fadeRoutine.IsRunning;
        }

        public void UpdateIndicator(Vector2 position, float angle)
        {
            _transform.localPosition = position;

            // offset the angle by 90 degrees
            _indicatorRotation.z = (angle * Mathf.Rad2Deg) - 90.0f;

            Quaternion _quaternionRotation = Quaternion.Euler(
                0,
                0,
                _indicatorRotation.z);

            if (!ReferenceEquals(_image, null))
            {
                _image.transform.localRotation = _quaternionRotation;
            }

            // Only the pointer child rotates; the icon is forced to world identity so it stays
            // upright.
            _deviceImage.transform.rotation = Quaternion.identity;
        }

        /* Coroutine Methods */

        private IEnumerator BlinkRoutine()
        {
            if (_image != null)
            {
                var targetColor = _image.color;

                float Radians = 0;
                // The counter advances by deltaTime / 0.1, which is 10 per second, and stops at 6π
                // (about 18.85), so a blink lasts roughly 1.9 seconds. Alpha follows
                // MathUtility.Sin of the counter plus one, scaled by 0.7.
                while (Radians < 6f * Mathf.PI)
                {
                    targetColor.a = MathUtility.Sin(Radians + 1) * 0.7f;

                    _image.color = targetColor;

                    Radians += Time.deltaTime / 0.1f;

                    yield return null;
                }

                // make sure we're full opacity!

                targetColor.a = 1f;
                // Alpha is forced to 1 after the loop so the pointer never ends partly
                // transparent.
                _image.color = targetColor;
            }
        }

        // !Important!
        // This assumes the rotating image is diabled
        private IEnumerator FadeOutRoutine()
        {
            if (_image != null && _deviceImage != null)
            {
                var targetColor = Color.white;
                float time = 0;

                // Mathf.Lerp clamps t to 0..1 and time grows by deltaTime / 3, so alpha falls
                // linearly from 1 to 0 over about 3 seconds; the loop ends on the frame it reaches
                // 0.
                while (targetColor.a > 0)
                {
                    targetColor.a = Mathf.Lerp(1f, 0f, time);

                    _deviceImage.color = targetColor;

                    time += Time.deltaTime / 3f;
                    
                    yield return null;
                }

            }
        }
    }
}
