using UnityEngine;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Texture atlas containing sprites for different ranking (levels) to display in UI 
    /// </summary>
    public interface IRankAtlas : IAtlas
    {
        /// <summary>
        /// Level ID overload. The inherited GetSprite(string) is still available.
        /// </summary>
        Sprite GetSprite(int levelID);
    }
}
