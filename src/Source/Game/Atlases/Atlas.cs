/*
 * Abstract base that wraps a SpriteAtlas and looks sprites up by name.
 */
namespace Source.Game.Atlases
{
    using System;
    using UnityEngine;
    using UnityEngine.U2D;

    public abstract class Atlas : IAtlas, IDisposable
    {
        protected SpriteAtlas _atlas;

        public Atlas(SpriteAtlas atlas)
        {
            _atlas = atlas;
        }

        /// <summary>
        /// Drops the atlas reference, after which GetSprite returns null instead of throwing.
        /// </summary>
        public void Dispose()
        {
            _atlas = null;
        }

        public Sprite GetSprite(string name)
        {
            // Stays null when no atlas is held.
            Sprite sprite = null;

            if(_atlas != null)
            {
                sprite = _atlas.GetSprite(name);
            }

            return sprite;
        }
    }
}
