/*
 * Holds a SpriteAtlas of HUD sprites and returns sprites from it by name. A null atlas is logged
 * once, when the object is built.
 */
using System;
using SBM.Logging;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public class UIHudSpriteAtlas : IDisposable
    {
        private readonly ISBMLog _logger;
        private readonly SpriteAtlas _uiHudAtlas;
        
        public UIHudSpriteAtlas(ISBMLog logger, SpriteAtlas uiHUD)
        {
            _logger = logger;
            _uiHudAtlas = uiHUD;
            // The object is still built when the atlas is null, and every later GetUIHudSprite
            // call returns null.
            if (_uiHudAtlas == null)
            {
                _logger.LogError($"{nameof(_uiHudAtlas)} is NotificationServices injected!");
            }
        }
        
        /// <summary>
        /// Dispose does nothing, because the class holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        public Sprite GetUIHudSprite(string name)
        {
            Sprite sprite = null;

            if (_uiHudAtlas != null)
            {
                sprite = _uiHudAtlas.GetSprite(name);
            }

            return sprite;
        }
    }
}
