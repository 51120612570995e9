/*
 * Finds rank sprites by level ID: the injected data service turns the ID into a Level record, and
 * its Asset name is looked up in the wrapped atlas.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SBM.DependencyInjection;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public sealed class RankAtlas : Atlas, IRankAtlas
    {
        private IDataService _dataService;

        /// <summary>
        /// The service arrives through this setter after construction, so GetSprite returns null
        /// until injection has happened.
        /// </summary>
        [Inject]
        private IDataService DataService
        {
            set => _dataService = value;
        }

        public RankAtlas(SpriteAtlas atlas)
            : base(atlas)
        {
        }

        /// <summary>
        /// Returns null when there is no service or no Level for the ID.
        /// </summary>
        public Sprite GetSprite(int levelID)
        {
            Sprite sprite = null;

            if (_dataService != null)
            {
                Level level = _dataService.GetLevel(levelID);
                if (level != null)
                {
                    sprite = GetSprite(level.Asset);
                }
            }
            
            return sprite;
        }
    }
}
