using System.Collections;
using Source.Core.Tweens;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
    /// <summary>
    /// Displays a floating damage number using the pooling system.
    /// </summary>
    public sealed class DamageNumber : MonoPoolable, IInitialize
    {
        #region Serialized Fields

        [SerializeField] private TextMeshPro _textMeshProObject;

        #endregion
        
        /// <summary>
        /// Z is fixed at EndScale; only x and y shrink from 1.5 down to 1.
        /// </summary>
        private const float StartScale = 1.5f;
        private const float EndScale = 1f;
        /// <summary>
        /// Damage under 50 lasts 0.75 s, 50 to 99 lasts 1 s, and 100 or more lasts 1.25 s.
        /// </summary>
        private const int LowDamage = 50;
        private const int MidDamage = 100;
        private const float LowTweenTime = 0.75f;
        private const float MidTweenTime = 1f;
        private const float MaxTweenTime = 1.25f;

        private ITween<Vector2> _tweener;
        private Vector3 _scale;
        private float _tweenTime;
        private Color _cachedColor;

        /// <summary>
        /// _tweener.
        /// </summary>
        [Inject] public ITween<Vector2> Tweener { get => _tweener; set => _tweener = value; }

        /// <summary>
        /// Init.
        /// </summary>
        public void Initialize()
        {
            if (_tweener == null)
                _logger.LogError("Tweener object is null.");
        }
        
        /// <summary>
        /// Destroy life cycle event handler.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_tweener != null && _tweener.State == TweenState.Running)
                _tweener.Stop();
            _tweener = null;
        }

        /// <summary>
        /// Triggers the display sequence for damage number.
        /// </summary>
        /// <param name="start">Where the damage number should start.</param>
        /// <param name="end">Where the damage number should end.</param>
        /// <param name="damage">The ammount of the damage number.</param>
        /// <param name="color">The colour of the damage number (red for player health, blue for armour).</param>
        public void ShowDamage(Vector2 start, Vector2 end, int damage, Color color)
        {
            _scale.x = StartScale;
            _scale.y = StartScale;
            _scale.z = EndScale;
            // Starting a coroutine requires an active GameObject.
            StartCoroutine(DamageTakenRoutine(start, end, damage, color));
        }
        
        /// <summary>
        /// Coroutine for an individual damage number its simple lifetime animation.
        /// </summary>
        private IEnumerator DamageTakenRoutine(Vector2 start, Vector2 end, int damage, Color color)
        {
            // Both the tweener and the text are required; otherwise nothing is shown.
            if (_tweener != null && _textMeshProObject != null)
            {
                _textMeshProObject.enabled = true;
            
                _textMeshProObject.text = damage.ToString();

                if (damage < LowDamage)
                {
                    _tweenTime = LowTweenTime;
                }
                else if (damage < MidDamage)
                {
                    _tweenTime = MidTweenTime;
                }
                else
                {
                    _tweenTime = MaxTweenTime;
                }

                _tweener.Start(start, end, EasingTypes.CubicIn, _tweenTime);
                float currentTimer = 0;

                //Slowly fades out and scales down 
                while (_tweener.State == TweenState.Running)
                {
                    float progress = currentTimer / _tweenTime;
                    // Scale drops 3 per unit of progress and stops at 1. It reaches 1 at one sixth
                    // of the duration, for example 0.125 s of a 0.75 s number.
                    float scaleSize = Mathf.Max(EndScale, StartScale - progress * 3);

                    transform.position = _tweener.Value;
                    // This applies the scale computed on the previous frame, because _scale is
                    // updated below.
                    transform.localScale = _scale;
                    _cachedColor = color;
                    // Alpha fades linearly on this loop's own clock, not the tweener's.
                    _cachedColor.a = 1 - progress;
                    _scale.x = scaleSize;
                    _scale.y = scaleSize;
                    _textMeshProObject.color = _cachedColor;

                    currentTimer += Time.deltaTime;
                    _tweener.Update();

                    yield return null;
                }

                // The loop can exit before alpha reaches 0, so full transparency is forced before
                // release.
                _cachedColor.a = 0f;
                _textMeshProObject.color = _cachedColor;
                Release();

                // The text is disabled after release, and the next ShowDamage turns it back on.
                _textMeshProObject.enabled = false;
            }
        }
    }
}
