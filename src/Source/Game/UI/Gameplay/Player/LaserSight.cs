/*
 * Draws an aiming line between two local points using three sprites: a tip anchored at the start,
 * a stretched body continuing from the tip, and a dot at the end. Each update rotates the tip and
 * body to the aim direction. It masks the tip when the line is shorter than the tip, sizes the
 * body to the rest, and halves alpha when ammo is empty. One MaterialPropertyBlock serves all
 * three renderers, so each write sets that renderer's texture before applying.
 */
using Source.Core.Util;
using NorviRio.Core;
using System.Runtime.CompilerServices;
using SBM;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class LaserSight : SBMBehaviour
    {
        const float MaxRayCastDistance = 100f;
        /// <summary>
        /// The alpha multiplier at zero ammo, which turns a starting alpha of 1 into 0.5.
        /// </summary>
        const float DimFactor = 0.5f;

        MaterialPropertyBlock _shaderPropertyBlock;

        Transform   _laserDotTransform;
        Transform   _laserTipTransform;
        Transform   _laserTransform;

        [SerializeField] SpriteRenderer _laser;
        [SerializeField] SpriteRenderer _laserTip;
        [SerializeField] SpriteRenderer _laserDot;

        /// <summary>
        /// Shared by all three sprites; only its alpha is ever changed.
        /// </summary>
        Color _laserColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        protected override void Awake()
        {
            base.Awake();

            if (_laser != null)
            {
                _laserTransform = _laser.transform;
            }

            if (_laserDot != null)
            {
                _laserDotTransform = _laserDot.transform;
            }

            if (_laserTip != null)
            {
                _laserTipTransform = _laserTip.transform;
            }

            _shaderPropertyBlock = new MaterialPropertyBlock();

            InitShaderDefaults();
        }

        public void UpdateLaserSight(Vector2 start, Vector2 end, float ammoPercent)
        {
            Vector2 dir = (end - start).normalized;
            // The angle is measured from local up, so sprites drawn pointing up line up with the
            // aim. Aiming along +x gives -90 degrees.
            float zAngle = Vector2.SignedAngle(Vector3.up, dir);

            float alpha = 1.0f;

            // An exact comparison, so any positive ammo keeps full alpha.
            if (ammoPercent == 0.0f)
            {
                alpha *= DimFactor;
            }

            _laserColor.a = alpha;

            // Runs before UpdateLaser, which then replaces the tip's _MaskValue of 1 with the real
            // mask.
            SetAlphas();

            UpdateLaser(start, end, dir, zAngle);

            if (_laserDot != null)
            {
                _laserDotTransform.localPosition = end;
            }
        }

        private void InitShaderDefaults()
        {
            if (_shaderPropertyBlock != null)
            {
                _shaderPropertyBlock.Clear();

                // Because the block is shared, _MainTex is set per renderer so each sprite keeps
                // its own texture.
                _shaderPropertyBlock.SetTexture("_MainTex", _laser.sprite.texture);
                _shaderPropertyBlock.SetFloat("_MaskValue", 1);
                _laser.SetPropertyBlock(_shaderPropertyBlock);

                _shaderPropertyBlock.SetTexture("_MainTex", _laserDot.sprite.texture);
                _shaderPropertyBlock.SetFloat("_MaskValue", 1);
                _laserDot.SetPropertyBlock(_shaderPropertyBlock);

                _shaderPropertyBlock.SetTexture("_MainTex", _laserTip.sprite.texture);
                // The tip reuses the _MaskValue of 1 still held in the block from the dot.
                _laserTip.SetPropertyBlock(_shaderPropertyBlock);
            }
        }

        private void SetAlphas()
        {
            if (_shaderPropertyBlock != null)
            {
                _shaderPropertyBlock.SetTexture("_MainTex", _laser.sprite.texture);
                _shaderPropertyBlock.SetColor("_Color", _laserColor);
                _shaderPropertyBlock.SetFloat("_MaskValue", 1);
                _laser.SetPropertyBlock(_shaderPropertyBlock);

                _shaderPropertyBlock.SetTexture("_MainTex", _laserDot.sprite.texture);
                _shaderPropertyBlock.SetColor("_Color", _laserColor);
                _shaderPropertyBlock.SetFloat("_MaskValue", 1);
                _laserDot.SetPropertyBlock(_shaderPropertyBlock);

                _shaderPropertyBlock.SetTexture("_MainTex",  _laserTip.sprite.texture);
                _shaderPropertyBlock.SetColor("_Color", _laserColor);
                _laserTip.SetPropertyBlock(_shaderPropertyBlock);
            }
        }

        private void UpdateLaser(Vector3 start, Vector3 end, Vector3 direction, float angle)
        {
            if (_laser != null && _laserTip != null )
            {
                // Take a tip 2 units tall and a sight 5 long: sharedSize is 2 and extraSize is 3.
                // The tip shows fully, and the body starts 2 units along the aim with a height of
                // 3. At length 1 the tip mask is 0.5 and the body height is zero.
                float sightDist = (end - start).magnitude;
                float sharedSize = Mathf.Min(sightDist, _laserTip.size.y);
                float extraSize = sightDist - sharedSize;

                _laserTipTransform.localPosition = start;
                _laserTipTransform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);

                // The block still holds the tip's texture and colour from SetAlphas, so only the
                // mask changes here.
                _shaderPropertyBlock.SetFloat("_MaskValue", sharedSize / _laserTip.size.y);
                _laserTip.SetPropertyBlock(_shaderPropertyBlock);

                _laserTransform.localPosition = start + (direction * sharedSize);
                _laserTransform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);

                _laser.size = new Vector2(_laser.size.x, extraSize);
            }
        }

        #region Customization

        /// <summary>
        /// Only toggles the renderers; UpdateLaserSight still moves and resizes them while they are
        /// disabled.
        /// </summary>
        public void ToggleLaserSight(bool enable)
        {
            if (_laser != null)
            {
                _laser.enabled = enable;
            }

            if (_laserTip != null)
            {
                _laserTip.enabled = enable;
            }

            if (_laserDot != null)
            {
                _laserDot.enabled = enable;
            }
        }

        #endregion
    }
}
