/*
 * Shows a bullet tracer as an animated sprite, stretched vertically according to the shot
 * distance, and fades it out when cleared. The inherited frame animation picks which sprite is
 * shown each update. DoTravel sets the stretch, and ClearTrail starts a fade whose length depends
 * on it. After the fade the tracer is reset to zero height, white colour and frame 0. While a fade
 * runs, state changes are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    using System.Collections;

    public sealed class BulletTracerTrail : MultiTexturedTrail
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private List<Sprite> _trailSprites;

        private float _ratio;
        private const float TrailHeight = 512f;
        private const float UnityUnits = 1f / 64f;

        public BulletTracerTrail() : base()
        {}

        protected override void Awake()
        {
            base.Awake();
            
            _frameCount = _trailSprites.Count;
            
            // Starts hidden until a shot enables it.
            SetTrailState(false);
        }

        private IEnumerator FadeRoutine()
        {
            _fading = true;
            Color currentColor = _spriteRenderer.color;
            float fadeTime = 0;
            // Short shots (ratio below 1.5) fade in 0.3 s and capped ones in 0.75 s; because
            // _ratio is capped at 1.5, only the cap itself gets the longer fade.
            float speed = _ratio < 1.5f ? 0.3f : 0.75f;
            
            while (currentColor.a > 0)
            {
                currentColor.a = Mathf.Lerp(1f, 0f, fadeTime / speed);
                _spriteRenderer.color = currentColor;
                fadeTime += Time.deltaTime;
                yield return null;
            }
            
            SetTrailState(false);
            
            ResetTrailImplementation();
        }
        
        protected override void ResetTrailImplementation()
        {
            SetTrailStateImplementation(false);
            
            if (_transform != null)
            {
                // Zero vertical scale keeps the sprite invisible until DoTravel stretches it
                // again.
                _transform.localScale = new Vector2(1f, 0f);
            }
            _spriteRenderer.color = Color.white;
            _fading = false;
            _currentAnimationTime = 0f;
            _currentFrame = 0;
        }

        protected override void ClearTrailImplementation()
        {
            // A coroutine can't be started on a deactivated GameObject.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(FadeRoutine());
            }
        }

        protected override void UpdateTrailImplementation()
        {
            // Base handles the animation logic
            base.UpdateTrailImplementation();
            
            // ReferenceEquals checks only for a missing reference and bypasses Unity's overloaded
            // null check.
            if (!ReferenceEquals(_spriteRenderer, null) && !ReferenceEquals(_trailSprites, null) && _trailSprites.Count > 0)
            {
                _spriteRenderer.sprite = _trailSprites[_currentFrame];
            }
        }

        protected override void SetTrailStateImplementation(bool enable)
        {
            // If we're fading, skip this. Otherwise, when 'fade' callback gets invoked - within FadeRoutine - the renderer gets enabled, which disrupts the vfx.
            if (!_fading)
            {
                if (enable && _transform != null)
                {
                    // Enabling collapses the sprite to zero height; DoTravel later sets the real
                    // height.
                    _transform.localScale = new Vector2(1f, 0f);
                }
            
                if (_spriteRenderer != null)
                {
                    _spriteRenderer.enabled = enable;
                }
            
                _updateTrail = enable;
            }
        }

        protected override void DoTravel(float distance, Transform destination, Vector2 destinationPoint)
        {
            // Vertical scale is distance / 8, capped at 1.5. A 4-unit shot gives 0.5; a 20-unit
            // shot gives 2.5, which is capped to 1.5.
            _ratio = distance / 8f;
            
            if (_ratio > 1.5f)
            {
                _ratio = 1.5f;
            }
            
            if (!ReferenceEquals(_transform, null))
            {
                _cachedVector.x = 1f;
                _cachedVector.y = _ratio;
                _transform.localScale = _cachedVector;
            }
        }
    }
}
