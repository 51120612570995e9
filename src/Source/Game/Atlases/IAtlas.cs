using System;
using UnityEngine;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Atlas of sprites from unity3d, packed into a single
    /// larger file when building the atlas, to reduced texture swaps & overdraw.
    /// </summary>
    public interface IAtlas : IDisposable
    {
        /// <summary>
        /// Name lookup. Derived atlases add their own integer-keyed overloads.
        /// </summary>
        Sprite GetSprite(string name);
    }
}
