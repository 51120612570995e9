/*
 * Fades a TrailRenderer trail out when cleared, using the SBM coroutine type so a running fade can
 * be checked and stopped. Awake stores the renderer's original colours, and enabling the trail
 * restores them. Clearing stops any running fade, then starts a new one that lowers the start
 * colour's alpha to zero over 0.3 seconds and disables the renderer. While the fade runs, state
 * changes are ignored. Travel, reset and per-frame update do nothing.
 */
using StarCoroutine = SBM.SBMCoroutine;
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    using System.Collections;
    using UnityEngine;

    public class FragmentTrail : BaseProjectileTrail
    {
        [SerializeField]
        private TrailRenderer _trailRenderer;

        /// <summary>
        /// Prefab colours, restored whenever the trail is enabled after a fade has changed them.
        /// </summary>
        private Color _originalStartColor;
        private Color _originalEndColor;
        private StarCoroutine _flakTrailRoutine;
        /// <summary>
        /// True for the length of a fade; SetTrailStateImplementation ignores calls while it is
        /// set.
        /// </summary>
        private bool _fading;

        protected override void Awake()
        {
            base.Awake();

            if (_trailRenderer != null)
            {
                _originalStartColor = _trailRenderer.startColor;
                _originalEndColor = _trailRenderer.endColor;
            }
            else
            {
                // Adding in case a prefab was poorly made or something.
                LogError("Trail renderer reference not set! GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_flakTrailRoutine != null)
            {
                // Stops the fade so it no longer touches the renderer after destruction.
                _flakTrailRoutine.Stop();
            }
            
            _flakTrailRoutine = null;
        }

        protected override void ClearTrailImplementation()
        {
            // We're being disabled. Ensure any old Routine is stopped so we don't mistakenly have concurrent ones, then run
            if (_flakTrailRoutine != null && _flakTrailRoutine.IsRunning)
            {
                _flakTrailRoutine.Stop();
                // Clears the flag left by the stopped fade; the new routine sets it again.
                _fading = false;
            }

            // A coroutine can't be started on a deactivated GameObject.
            if (gameObject.activeInHierarchy)
            {
                _flakTrailRoutine = SBMStartCoroutine(FadeTrailRoutine());
            }
        }

        protected override void DoTravel(float distance, Transform destination, Vector2 destinationPoint)
        {
        }

        protected override void ResetTrailImplementation()
        {
        }

        protected override void SetTrailStateImplementation(bool enable)
        {
            // If we're fading disrupt nothing.
            if (!_fading && _trailRenderer != null)
            {
                _trailRenderer.enabled = enable;

                if (enable)
                {
                    _trailRenderer.startColor = _originalStartColor;
                    _trailRenderer.endColor = _originalEndColor;
                }
            }
        }

        protected override void UpdateTrailImplementation()
        {
        }

        protected IEnumerator FadeTrailRoutine()
        {
            Color currentColor = _trailRenderer.startColor;
            // Fades from the current alpha rather than 1, so a fade restarted partway continues
            // from where the last one stopped. Only the start colour is faded.
            float currentAlpha = _trailRenderer.startColor.a;
            float fadeTime = 0;
            _fading = true;
            
            while(currentColor.a > 0)
            {
                currentColor.a = Mathf.Lerp(currentAlpha, 0f, fadeTime / 0.3f);
                _trailRenderer.startColor = currentColor;
                fadeTime += Time.deltaTime ;
                yield return null;
            }
            
            // Cleared before disabling, because SetTrailStateImplementation does nothing while
            // _fading is true.
            _fading = false;
            SetTrailStateImplementation(false);
        }
    }
}
