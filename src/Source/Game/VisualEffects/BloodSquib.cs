/*
 * Pooled blood burst effect. Burst sets the animator's Play trigger and starts a coroutine that
 * waits frame by frame until the base layer reaches its Finish state, then raises
 * BloodBurstComplete with this instance. SetAlpha fades the sprite while keeping its colour.
 */
using SBM;
using SBM.DependencyInjection.Factories;

using UnityEngine;

namespace Source.Game.VisualEffects
{
    public delegate void BloodBurtAnimationComplete(BloodSquib bloodSquib);

    public sealed class BloodSquib : MonoPoolable
    {
        private static readonly int PlayHash = Animator.StringToHash("Play");
        private static readonly int FinishStateHash = Animator.StringToHash("Base Layer.Finish");

        private SBMCoroutine _burstRoutine;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private SpriteRenderer _bloodSpurtRenderer;

        public event BloodBurtAnimationComplete BloodBurstComplete;

        public void Burst()
        {
            if (_animator != null)
            {
                _animator.SetTrigger(PlayHash);

                // A second Burst while the wait is still running only re-triggers the animation,
                // so each running wait raises just one completion event.
                if (_burstRoutine == null || !_burstRoutine.IsRunning)
                {
                    _burstRoutine = SBMStartCoroutine(BloodBurstAnimationRoutine());
                }
            }
        }

        private System.Collections.IEnumerator BloodBurstAnimationRoutine()
        {
            if (_animator != null)
            {
                // Polls layer 0 every frame, so the event fires on the first frame the animator
                // reports the Finish state.
                while (_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != FinishStateHash)
                {
                    yield return null;
                }

                // Copied to a local before the null check, so the invocation uses a single read of
                // the event.
                BloodBurtAnimationComplete handler = BloodBurstComplete;

                handler?.Invoke(this);
            }
        }

        public void SetAlpha(float alpha)
        {
            if (_bloodSpurtRenderer != null)
            {
                Color color = _bloodSpurtRenderer.color;
                color.a = alpha;

                _bloodSpurtRenderer.color = color;
            }
        }
    }
}
