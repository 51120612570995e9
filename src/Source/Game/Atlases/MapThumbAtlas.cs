/*
 * Wraps a SpriteAtlas in the Atlas base type and adds no behavior of its own.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public sealed class MapThumbAtlas : Atlas
    {
        public MapThumbAtlas(SpriteAtlas atlas)
            : base(atlas)
        {
        }
    }
}
