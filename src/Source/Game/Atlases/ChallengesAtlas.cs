/*
 * Atlas subclass for challenge sprites that adds nothing to the base name lookup.
 */
namespace Source.Game.Atlases
{
    using UnityEngine.U2D;

    public sealed class ChallengesAtlas : Atlas
    {
        public ChallengesAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }
    }
}
