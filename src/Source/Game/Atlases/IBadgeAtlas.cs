using UnityEngine;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Specific implementation of a texture atlas containing badge sprites
    /// </summary>
    public interface IBadgeAtlas : IAtlas
    {
        /// <summary>
        /// Badge ID overload. The inherited GetSprite(string) is still available.
        /// </summary>
        Sprite GetSprite(int badgeID);
    }
}
