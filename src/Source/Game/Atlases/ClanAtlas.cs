/*
 * Atlas for clan tag symbols, with sprites looked up by numeric id.
 */
namespace Source.Game.Atlases
{
    using UnityEngine;
    using UnityEngine.U2D;

    public sealed class ClanAtlas : Atlas
    {
        public ClanAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }

        /// <summary>
        /// Reads the atlas directly, so it throws once Dispose has cleared the reference.
        /// </summary>
        public int Count
        {
            get
            {
                return _atlas.spriteCount;
            }
        }

        public Sprite GetSprite(int clanSymbolID)
        {
            // For example, id 3 looks up the sprite named "ClanTagSymbol3".
            var sprite = GetSprite(string.Concat("ClanTagSymbol", clanSymbolID));

            return sprite;
        }
    }
}
