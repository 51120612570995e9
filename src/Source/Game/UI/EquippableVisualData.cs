using Source.Game.Data;
using Source.Game.UI.PhotoStudio;

using UnityEngine;
using UnityEngine.Serialization;

namespace Source.Game.UI
{
    /// <summary>
    /// Serializable class encapsulating data needed for equippables.
    /// </summary>
    public abstract class EquippableVisualData : VisualInfo, IEquippable
    {
        #region Serialized Fields
        /// <summary>
        /// This field is private, unlike the others, so derived classes read it only through
        /// AssetBundleName. All paths below are plain strings, and nothing here checks that they
        /// exist.
        /// </summary>
        [SerializeField] 
        private string _assetBundleName;

        /// <summary>
        /// FormerlySerializedAs loads values stored under "_inGameModel". Removing it would blank
        /// this field in assets still saved with that name.
        /// </summary>
        [Header("Game Assets"), SerializeField, FormerlySerializedAs("_inGameModel")]
        protected string _inGamePrefab;

        /// <summary>
        /// FormerlySerializedAs loads values stored under "_menuModel". Removing it would blank
        /// this field in assets still saved with that name.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_menuModel")]
        protected string _menuPrefab;

        [SerializeField]
        protected string _blueprintPrefab;

        [Header("Materials"), SerializeField]
        protected string _materialLowRes;

        [SerializeField]
        protected string _materialHighRes;

        [SerializeField]
        protected string _materialHighResIBL;

        [SerializeField]
        protected string _materialTeamOne;

        [SerializeField]
        protected string _materialTeamTwo;

        [Header("Sprites"), SerializeField]
        protected string _outline;

        [SerializeField]
        protected string _cardSprite;

        [SerializeField]
        protected string _cardSpriteAtlas;

        /// <summary>
        /// FormerlySerializedAs loads values stored under "_cardBgAsset". Removing it would blank
        /// this field in assets still saved with that name.
        /// </summary>
        [Header("Weapon Card"), SerializeField, FormerlySerializedAs("_cardBgAsset")]
        protected string _cardBackground;

        [SerializeField]
        protected string _cardEffect;

        [Header("Settings"), SerializeField]
        protected PhotoSettingsData _cardPhotoSettings;

        #endregion // Serialized Fields

        #region IEquippable Interface

        /// <summary>
        /// Interface property to get in-game prefab recourse path.
        /// </summary>
        public string InGamePrefab => _inGamePrefab;

        /// <summary>
        /// Interface property to get asset bundle name
        /// </summary>
        public string AssetBundleName => _assetBundleName;

        /// <summary>
        /// Interface property to get menu prefab recourse path.
        /// </summary>
        public string MenuPrefab => _menuPrefab;

        /// <summary>
        /// Interface property to get blueprint prefab recourse path.
        /// </summary>
        public string BlueprintPrefab => _blueprintPrefab;

        /// <summary>
        /// Interface property to get low resoulution shader material recourse path.
        /// </summary>
        public string MaterialLowRes => _materialLowRes;

        /// <summary>
        /// Interface property to get high resolution shader material recourse path.
        /// </summary>
        public string MaterialHighRes => _materialHighRes;

        /// <summary>
        /// Interface property to get high resolution shader material recourse path.
        /// </summary>
        public string MaterialHighResIBL => _materialHighResIBL;

        /// <summary>
        /// Interface property to get team one shader material recourse path.
        /// </summary>
        public string MaterialTeamOne => _materialTeamOne;

        /// <summary>
        /// Interface property to get team two shader material recourse path.
        /// </summary>
        public string MaterialTeamTwo => _materialTeamTwo;

        /// <summary>
        /// Interface property to get equippable outline icon recourse path.
        /// </summary>
        public string Outline => _outline;

        /// <summary>
        /// Interface property to get or set weapon card sprite asset path.
        /// </summary>
        public string CardSprite
        {
            get
            {
                return _cardSprite;
            }
            // CardSprite and CardSpriteAtlas are the only members with setters. Every other path
            // here is read-only through this class.
            set
            {
                _cardSprite = value;
            }
        }

        /// <summary>
        /// Like CardSprite, this path can be replaced at runtime. The two are stored independently
        /// and not kept in step.
        /// </summary>
        public string CardSpriteAtlas
        {
            get
            {
                return _cardSpriteAtlas;
            }
            set
            {
                _cardSpriteAtlas = value;
            }
        }

        /// <summary>
        /// Interface property to get weapon card background asset path.
        /// </summary>
        public string CardBackground => _cardBackground;

        /// <summary>
        /// Interface property to get weapon card effect material asset path.
        /// </summary>
        public string CardEffect => _cardEffect;

        /// <summary>
        /// Interface property to get photo studio settings.
        /// </summary>
        public PhotoSettingsData CardPhotoSettings => _cardPhotoSettings;
        #endregion // IEquippable Interface
    }
}
