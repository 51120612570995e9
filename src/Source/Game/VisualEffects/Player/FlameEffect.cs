/*
 * Player flame sprite effect. Display starts the animation with a random horizontal flip when
 * shown and stops it when hidden. ChangeAlpha sets opacity from a 0 to 100 amount, and Parent
 * attaches the effect one unit above a new parent.
 */
using System;

using SBM;

using UnityEngine;

namespace Source.Game.VisualEffects.Player
{
    public sealed class FlameEffect : SBMBehaviour
    {
        private const int AnimationState = 0;

        private static readonly Vector3 EffectOffset = new Vector3(0f, 1f, 0.0f);

        [SerializeField]
        private SpriteRenderer _renderer;

        [SerializeField]
        private Animator _animator;

        public void Initialize()
        {
            if (_renderer == null)
            {
                LogError("SpriteRenderer has not been hooked up in the inspector!");
            }

            if (_animator == null)
            {
                LogError("Animator has not been hooked up in the inspector!");
            }
        }

        public void Dispose()
        {
        }

        public void Display(bool show)
        {
            if (_renderer != null && _animator != null)
            {
                // Acts only on a change of visibility, so repeated Display(true) calls neither
                // re-roll the flip nor restart the animation.
                if (show && !_renderer.enabled)
                {
                    _renderer.flipX = UnityEngine.Random.value > 0.5f;
                    _renderer.enabled = true;
                    _animator.Play(AnimationState);
                }
                else if (!show && _renderer.enabled)
                {
                    _renderer.enabled = false;
                    _animator.StopPlayback();
                }
            }
        }

        public void ChangeAlpha(int currentAmount)
        {
            if (_renderer != null)
            {
                // The amount is treated as a percentage: 75 gives an alpha of 0.75.
                _renderer.SetAlpha(currentAmount / 100f);
            }
        }

        public void Parent(Transform transform)
        {
            if (transform != null && _transform != null)
            {
                _transform.SetParent(transform);
                // Set as a local position, so the offset follows the new parent's rotation and
                // scale.
                _transform.localPosition = EffectOffset;
            }
        }
    }
}
