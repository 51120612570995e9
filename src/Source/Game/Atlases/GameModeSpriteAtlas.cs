/*
 * Holds the game-mode SpriteAtlas and looks sprites up by name, logging an error at construction
 * when no atlas is given.
 */
namespace Source.Game.Atlases
{
    using SBM.Logging;
    using System;
    using UnityEngine;
    using UnityEngine.U2D;

    public sealed class GameModeSpriteAtlas : IGameModeSpriteAtlas, IDisposable
    {
        private ISBMLog _logger;
        private SpriteAtlas _gameModeAtlas;

        public GameModeSpriteAtlas(ISBMLog logger, SpriteAtlas gameMode)
        {
            _logger = logger;

            _gameModeAtlas = gameMode;

            // A missing atlas is only logged, so the object stays usable and GetGameModeSprite
            // returns null. The logger must be non-null for this call.
            if(_gameModeAtlas == null)
            {
                _logger.LogError("No game mode sprite atlas!");
            }
        }

        /// <summary>
        /// Clears both references, so later lookups return null.
        /// </summary>
        public void Dispose()
        {
            _logger = null;
            _gameModeAtlas = null;
        }

        public Sprite GetGameModeSprite(string name)
        {
            Sprite sprite = null;

            if(_gameModeAtlas != null)
            {
                sprite = _gameModeAtlas.GetSprite(name);
            }

            return sprite;
        }
    }
}
