/*
 * Looks up badge sprites by badge id. The injected data service maps the id to badge data, and
 * that data's Asset names the sprite in the wrapped atlas.
 */
namespace Source.Game.Atlases
{
    using SBM.DependencyInjection;
    using Source.Core.WebServices;
    using UnityEngine;
    using UnityEngine.U2D;

    public sealed class BadgeAtlas : Atlas, IBadgeAtlas
    {
        public const string MysteryBadgeAsset = "BadgeMissing";

        private IDataService _dataService;

        public BadgeAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }

        /// <summary>
        /// The setter is private and write-only, so the value can only arrive through injection.
        /// Until then, GetSprite(int) returns null.
        /// </summary>
        [Inject]
        private IDataService DataService
        {
            set
            {
                _dataService = value;
            }
        }

        public Sprite GetSprite(int badgeID)
        {
            Sprite sprite = null;

            // Null is returned when the service has not been injected, when GetBadge returns null,
            // or when the atlas lookup by Asset yields nothing.
            if(_dataService != null)
            {
                var data = _dataService.GetBadge(badgeID);

                if(data != null)
                {
                    sprite = GetSprite(data.Asset);
                }
            }

            return sprite;
        }
    }
}
