/*
 * Wraps a SpriteAtlas as an IGameSummaryAtlas by passing it unchanged to the Atlas base class.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public sealed class GameSummaryAtlas : Atlas, IGameSummaryAtlas
    {
        public GameSummaryAtlas(SpriteAtlas atlas)
            : base(atlas)
        {

        }
    }
}
