/*
 * Fills one weapon slot of a loadout row: the weapon name, card art for the type's base weapon, an
 * XP slider animated from the old to the new level and XP, and the XP gained label. When a mod was
 * unlocked, it also shows a message and a fade tint colored by the mod's rarity palette. The three
 * services arrive by injection, and Initialize only logs which are missing. The card sprite
 * received in OnSnapLoaded is kept with its visual data so OnDestroy can hand both back to the
 * visual data service.
 */
#region

using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SBM;
using SBM.DependencyInjection;
using Source.Game.Data;
using Source.Game.UI.Menus.Armory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Source.Core.Util;
using Source.Core.ResourceServices;
using NorviRio.Core;

#endregion

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class LoadoutWeaponEntry : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// Format string whose {0} takes a hex color from the rarity palette; the rest of the
        /// rich-text markup is fixed.
        /// </summary>
        private const string ModsUnlockedText = "NEW <#{0}>MODS <#FFCC33>UNLOCKED!";

        private IVisualDataService _visualDataService;
        private IDataService _dataService;
        private CustomColors _customColors;

        /// <summary>
        /// Kept after Populate so the card sprite can be released against the same visual data on
        /// destroy.
        /// </summary>
        private WeaponVisualData _weaponVisualData;
        private Sprite _weaponCardSprite;

        #region SerializeFields

        [SerializeField]
        private TMP_Text _modUnlockedText;
        [SerializeField]
        private TMP_Text _modUnlockedFadeText;
        [SerializeField]
        private TMP_Text _weaponText;
        [SerializeField]
        private AE_AnimateSlider _xpView;
        [SerializeField]
        private Image _weaponIcon;
        [SerializeField]
        private Image _weaponIconFade;
        [SerializeField]
        private Transform _xpGainedIcon;
        [SerializeField]
        private TMP_Text _xpGainedText;
        #endregion

        #region Injections

        [Inject]
        public IDataService DataService
        {
            set { _dataService = value; }
        }

        [Inject]
        public IVisualDataService VisualDataService
        {
            set { _visualDataService = value; }
        }

        [Inject]
        public CustomColors CustomColors
        {
            set { _customColors = value; }
        }

        #endregion

        #region Awake

        protected override void Awake()
        {
            base.Awake();
            if (_modUnlockedText == null)
                LogError("_modUnlockedText is null!");

            if (_modUnlockedFadeText == null)
                LogError("_modUnlockedFadeText is null!");

            if (_weaponText == null)
                LogError("_weaponText is null!");

            if (_xpView == null)
                LogError("_xpView is null!");

            if (_weaponIcon == null)
                LogError("_weaponIcon is null!");

            if (_weaponIconFade == null)
                LogError("_weaponIconFade is null!");

            if (_xpGainedText == null)
                LogError("_xpGainedText is null!");
        }

        #endregion

        #region IInitialize

        public void Initialize()
        {
            if (_dataService is null)
                LogError("_dataService is null!");

            if (_visualDataService is null)
                LogError("_visualDataService is null!");

            if (_customColors == null)
                LogError("_customColors is null!");
        }

        #endregion

        #region OnDestroy

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Release only runs when Populate set the visual data, that is, when a card sprite was
            // requested.
            if (_weaponVisualData != null)
            {
                _visualDataService.ReleaseCardSprite(_weaponVisualData, _weaponCardSprite);
            }
            _dataService = null;
            _visualDataService = null;
            _customColors = null;
        }

        #endregion

        public void Populate(string levelUpParam, WeaponType weaponType, Weapon modUnlocked, PlayerWeaponType oldInventory, PlayerWeaponType newInventory)
        {
            if (_weaponText != null && weaponType is not null)
            {
                _weaponText.text = weaponType.Name;
            }

            if (_dataService is not null && weaponType is not null)
            {
                Weapon baseWeapon = _dataService.GetBaseWeapon(weaponType.ID);
                _weaponVisualData = _visualDataService.GetWeapon(baseWeapon.ID);

                // The sprite is delivered to OnSnapLoaded rather than returned here.
                _visualDataService.GetCardSprite(_weaponVisualData, OnSnapLoaded);
            }

            if (_xpView != null)
            {
                int newLevel;
                int newXP;
                // A missing record on either side is treated as level 1 with 0 XP, so a weapon
                // with no old record animates from level 1 at 0 XP.
                if (newInventory is not null)
                {
                    newLevel = newInventory.LevelID;
                    newXP = newInventory.XP;
                }
                else
                {
                    newLevel = 1;
                    newXP = 0;
                }

                int oldLevel;
                int oldXP;

                if (oldInventory is not null)
                {
                    oldLevel = oldInventory.LevelID;
                    oldXP = oldInventory.XP;

                    // Level 0 is only logged; the slider still receives it.
                    if (oldLevel == 0)
                    {
                        _logger.LogError("Weapon {0} is at level 0", oldInventory.ID);
                    }
                }
                else
                {
                    oldLevel = 1;
                    oldXP = 0;
                }

                // The slider gets each level's XP threshold as a function of level, computed for
                // this weapon type.
                _xpView.Populate(levelUpParam, oldLevel, newLevel, oldXP, newXP, level => WeaponUtils.GetXPToCompleteLevel(weaponType, level));

                if (_xpGainedText != null)
                {
                    // For example, old 150 XP and new 400 XP shows "+250". No gain, or a drop,
                    // hides both the label and its icon instead of showing a zero or negative
                    // value.
                    int xpGained = newXP - oldXP;
                    if (xpGained > 0)
                    {
                        _xpGainedText.text = "+" + xpGained;
                    }
                    else
                    {
                        _xpGainedText.gameObject.SetActive(false);
                        if (_xpGainedIcon != null)
                        {
                            _xpGainedIcon.gameObject.SetActive(false);
                        }
                    }
                }
            }

            if (modUnlocked != null)
            {
                // The palette comes from the mod's rarity; a null palette leaves the mod text and
                // the fade tint as they were.
                WeaponCardPalette palette = WeaponUtils.RarityToColorPalette(_customColors, _logger, modUnlocked.RarityID);
                if (palette != null)
                {
                    Color color = palette.ModName;
                    if (_modUnlockedText != null && _modUnlockedFadeText != null)
                    {
                        string text = string.Format(ModsUnlockedText, color.ToHex());
                        _modUnlockedText.text = text;
                        _modUnlockedFadeText.text = text;
                    }

                    if (_weaponIconFade != null)
                    {
                        _weaponIconFade.color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the sprite for release in OnDestroy and shows it on both the icon and its fade
        /// copy.
        /// </summary>
        private void OnSnapLoaded(Sprite sprite)
        {
            _weaponCardSprite = sprite;
            if (_weaponIcon != null)
            {
                _weaponIcon.sprite = _weaponCardSprite;
            }
            if (_weaponIconFade != null)
            {
                _weaponIconFade.sprite = _weaponCardSprite;
            }
        }
    }
}
