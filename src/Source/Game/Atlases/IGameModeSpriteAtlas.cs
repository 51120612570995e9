using System;
using UnityEngine;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Sprite Atlas containing representation of game modes and their sprites for UI art
    /// </summary>
    public interface IGameModeSpriteAtlas : IDisposable
    {
        /// <summary>
        /// Does not derive IAtlas, so it can't be passed where an IAtlas is expected.
        /// </summary>
        Sprite GetGameModeSprite(string name);
    }
}
