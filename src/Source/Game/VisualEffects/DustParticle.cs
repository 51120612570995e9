/*
 * Pooled jump dust effect with a left and a right sprite, each with its own animator. ShowEffect
 * enables and plays one side or both. Update then times the run against the length of the right
 * animator's first clip, and once that time has passed it stops both animators and calls
 * OnAnimationCompleteHandler. Completion comes from this timer, not from the animation event that
 * Awake adds to the clip.
 */
using SBM;
using SBM.DependencyInjection.Factories;

using UnityEngine;

namespace Source.Game.VisualEffects
{
    public sealed class DustParticle : MonoPoolable
    {
        /// <summary>
        /// Name of the animator state that both sides play.
        /// </summary>
        private static readonly string StateName = "SmokeJumpController";

        private AnimationEvent _event;
        private OnAnimationComplete _onAnimationComplete;

        private bool _played;
        private bool _finished;
        private float _animationTimer;
        private AnimationClip _clip;

        [SerializeField]
        private SpriteRenderer _leftDustParticleEffectRenderer;

        [SerializeField]
        private SpriteRenderer _rightDustParticleEffectRenderer;

        [SerializeField]
        private Animator _leftDustParticleAnimator;

        [SerializeField]
        private Animator _rightDustParticleAnimator;

        public OnAnimationComplete OnAnimationCompleteHandler
        {
            get => _onAnimationComplete;
            set => _onAnimationComplete = value;
        }

        public bool IsFinished
        {
            get => _finished;
            // Update sets it to true on completion and ShowEffect sets it to false. The setter
            // lets callers reset it as well.
            set => _finished = value;
        }

        protected override void Awake()
        {
            base.Awake();

            if (_rightDustParticleAnimator != null)
            {
                // Only the right animator's first clip is read, and its length times both sides,
                // including the left-only case.
                _clip = _rightDustParticleAnimator.runtimeAnimatorController.animationClips[0];

                _event = new AnimationEvent();
                _event.intParameter = 10;
                _event.time = _clip.length;
                _event.functionName = "ToggleSprite";

                // Matching on the function name stops repeated Awake calls on the same clip, such
                // as from several instances sharing it, from adding duplicate events.
                if (!System.Array.Exists(_clip.events, existing => existing.functionName == _event.functionName))
                {
                    _clip.AddEvent(_event);
                }
            }
        }

        private void Update()
        {
            if (_played)
            {
                // The timer advances after this check, so completion lands on the first Update
                // where the accumulated delta time already exceeds the clip length.
                if (_animationTimer > _clip.length)
                {
                    _animationTimer = 0.0f;
                    _finished = true;
                    _played = false;

                    // Both animators are stopped even if only one side was played.
                    _rightDustParticleAnimator.StopPlayback();
                    _leftDustParticleAnimator.StopPlayback();

                    if (_onAnimationComplete != null)
                    {
                        _onAnimationComplete(this);
                    }
                }
                else
                {
                    _animationTimer += Time.deltaTime;
                }
            }
        }

        // Receiver for the clip-end animation event; completion is handled in Update.
        private void ToggleSprite(int value)
        {
        }

        public void ShowEffect(ParticleEffectType effectType)
        {
            if (_leftDustParticleAnimator != null && _rightDustParticleAnimator != null &&
                _leftDustParticleEffectRenderer != null && _rightDustParticleEffectRenderer != null)
            {
                // The flags are set before the type is checked, so a type other than Right, Left
                // or Air still completes after the clip length without showing anything.
                // _animationTimer is not reset here, so a call in the middle of a run continues
                // the existing countdown.
                _finished = false;
                _played = true;

                if (effectType == ParticleEffectType.Right)
                {
                    // Disabling the other side's renderer and animator keeps an earlier Air or
                    // opposite-side run from staying visible.
                    _leftDustParticleEffectRenderer.enabled = false;
                    _rightDustParticleEffectRenderer.enabled = true;

                    _leftDustParticleAnimator.enabled = false;
                    _rightDustParticleAnimator.enabled = true;

                    _rightDustParticleAnimator.Play(StateName);
                }
                else if (effectType == ParticleEffectType.Left)
                {
                    _rightDustParticleEffectRenderer.enabled = false;
                    _leftDustParticleEffectRenderer.enabled = true;

                    _rightDustParticleAnimator.enabled = false;
                    _leftDustParticleAnimator.enabled = true;

                    _leftDustParticleAnimator.Play(StateName);
                }
                else if (effectType == ParticleEffectType.Air)
                {
                    _rightDustParticleEffectRenderer.enabled = true;
                    _leftDustParticleEffectRenderer.enabled = true;

                    _rightDustParticleAnimator.enabled = true;
                    _leftDustParticleAnimator.enabled = true;

                    _leftDustParticleAnimator.Play(StateName);
                    _rightDustParticleAnimator.Play(StateName);
                }
            }
        }

        public void SetScale(Vector2 scale)
        {
            // Applies only when both renderers are assigned. It scales their transforms, not this
            // object.
            if (_leftDustParticleEffectRenderer != null && _rightDustParticleEffectRenderer != null)
            {
                _leftDustParticleEffectRenderer.transform.localScale = scale;
                _rightDustParticleEffectRenderer.transform.localScale = scale;
            }
        }
    }
}
