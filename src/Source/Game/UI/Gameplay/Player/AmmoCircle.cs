/*
 * Drives a radial fill shader on a sprite to show remaining ammo. Awake finds the centre of the
 * sprite's rectangle inside its texture in normalised coordinates and publishes it as the global
 * _Center shader vector. It then seeds a property block with the fill colour, the background
 * colour and a full arc. The later setters each change one value.
 */
using Source.Core.Util;
using NorviRio.Core;
using SBM;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class AmmoCircle : SBMBehaviour
    {
        Vector4         _textureCenter;
        MaterialPropertyBlock _propertyBlock;

        [SerializeField] SpriteRenderer     _fill;
        [SerializeField] Color              _backgroundColor;

        protected override void Awake()
        {
            base.Awake();

            float width = _fill.sprite.texture.width;
            float height = _fill.sprite.texture.height;

            float xMinNormalized = _fill.sprite.textureRect.xMin / width;
            float yMinNormalized = _fill.sprite.textureRect.yMin / height;
            float xMaxNormalized = _fill.sprite.textureRect.xMax / width;
            float yMaxNormalized = _fill.sprite.textureRect.yMax / height;

            // This is the midpoint of the normalised rect. For a 256-wide texture with the rect
            // spanning 64 to 128, the bounds are 0.25 and 0.5, so x is 0.375.
            _textureCenter.x = 0.5f * (xMaxNormalized - xMinNormalized) + xMinNormalized;
            _textureCenter.y = 0.5f * (yMaxNormalized - yMinNormalized) + yMinNormalized;

            // Set globally, so every material reading _Center gets the value from the last
            // AmmoCircle to wake.
            Shader.SetGlobalVector("_Center", _textureCenter);

            _propertyBlock = new MaterialPropertyBlock();

            _fill.GetPropertyBlock(_propertyBlock);

            _propertyBlock.SetColor("_RendererColor", _fill.color);
            _propertyBlock.SetColor("_BackGroundColor", _backgroundColor);
            _propertyBlock.SetFloat("_Arc", 1);

            _fill.SetPropertyBlock(_propertyBlock);
        }

        public void SetAmmo(float percentage)
        {
            // Reading the block back first keeps the other properties already set on the renderer.
            _fill.GetPropertyBlock(_propertyBlock);
            // The value is not clamped; 1 is the full arc set in Awake.
            _propertyBlock.SetFloat("_Arc", percentage);
            _fill.SetPropertyBlock(_propertyBlock);
        }

        public void SetFillColor(Color color)
        {
            _fill.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetColor("_RendererColor", color);
            _fill.SetPropertyBlock(_propertyBlock);
        }

        public void SetScale(Vector3 scale)
        {
            _transform.localScale = scale;
        }
    }
}
