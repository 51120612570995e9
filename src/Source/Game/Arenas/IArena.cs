using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Arenas
{
    /// <summary>
    /// Top-level configuration based object for given scene that represents an 
    /// arena in the game.
    /// </summary>
    public interface IArena
    {
        /// <summary>
        /// List of assets that play in the window of the player, affected by camera movement
        /// </summary>
        List<ArenaParallaxObject> ParallaxLayers { get; }

        /// <summary>
        /// What color to set as the camera background
        /// </summary>
        Color BackgroundColor { get; }
    }
}
