namespace Source.Game.Atlases
{
    using UnityEngine.U2D;

    /// <summary>
    /// Exposes only the base name lookup.
    /// </summary>
    public sealed class DirectivesAtlas : Atlas
    {
        public DirectivesAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }
    }
}
