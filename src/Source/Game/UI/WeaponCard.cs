/*
 * Shows one weapon as a reusable card. SetWeapon first clears the previous weapon's state. It then
 * fills the name labels, applies the rarity colour palette and switches on that rarity's glow
 * objects. For legendary weapons it loads a card effect prefab through a callback. SetCardTint
 * then lowers alpha on parts of the card when the weapon is not owned, and the mod panel shows
 * balance, gain, cost and a craft icon. The pool hooks Create and Release switch the GameObject on
 * and off, and Release also clears effects and the sprite. The injected services must be set
 * before use, because Initialize only logs when one is missing.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using SBM.Utility;
using Source.Core.Caches;
using Source.Core.ResourceServices;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Menus.Armory;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public class WeaponCard : AnimateUIElement, IDisplayable, IInitialize, IPoolable
    {
        [Header("Weapon")]
        [SerializeField]
        private TextMeshProUGUI _weaponFamilyName = null;

        [SerializeField]
        private TextMeshProUGUI _weaponModName = null;

        [SerializeField]
        private CardView _cardView = null;

        [SerializeField]
        private Image _familyNameBar = null;

        [SerializeField]
        private Image _cardStroke = null;

        [Header("TriHex")]
        [SerializeField]
        private Image _trihexBackground = null;

        [SerializeField]
        private Image _trihexGlow = null;

        [SerializeField]
        private Image _trihexStroke = null;

        [Header("Mods")]
        [SerializeField]
        private TMP_Text _modGain = null;

        [SerializeField]
        private Image _modBackground = null;

        [SerializeField]
        private Image _modStroke = null;

        [SerializeField]
        private TMP_Text _modBalance = null;

        [SerializeField]
        private TMP_Text _modCost = null;

        [SerializeField]
        private Image _modCraftIcon = null;

        [Header("Effects")]
        [SerializeField]
        private Transform _cardEffectPrefabRoot = null;

        // Glow effects
        [SerializeField]
        private GameObject[] _commonGlowEffects = null;

        [SerializeField]
        private GameObject[] _rareGlowEffects = null;

        [SerializeField]
        private GameObject[] _epicGlowEffects = null;

        [SerializeField]
        private GameObject[] _legendaryGlowEffects = null;

        [SerializeField]
        private EffectCombo _commonEffectCombo = null;

        [SerializeField]
        private EffectCombo _rareGlowEffectCombo = null;

        [SerializeField]
        private EffectCombo _epicGlowEffectCombo = null;

        [SerializeField]
        private EffectCombo _legendaryGlowEffectCombo = null;

        [SerializeField]
        private DropCounter _dropCounter = null;

        private GameObject _weaponInstance = null;

        private IVisualDataService _visualDataService = null;
        private IDataService _dataService = null;
        private CustomColors _customColors = null;

        /// <summary>
        /// Set only for legendary weapons that have visual data. When it is non-null, Clear knows
        /// it must hand a card effect back to the visual data service.
        /// </summary>
        private WeaponVisualData _weaponVisualData = null;

        /// <summary>
        /// Pool state: set by Create and Release, and also writable through Active.
        /// </summary>
        private bool _active = false;
        private const float LockedAlpha = 0.7f;
        private const float DesaturationStrength = 0.2f;

        /// <summary>
        /// The instantiated legendary card effect, created under _cardEffectPrefabRoot when the
        /// asset callback arrives. Clear passes it back and resets it to null.
        /// </summary>
        private GameObject _specialEffect = null;

        private Weapon _weapon = null;

        private IPlayerCache _playerCache = null;
        private ITween<int> _balanceTweener = null;
        private const float TweenDuration = 0.5f;

        /// <summary>
        /// The balance currently shown, used as the start value of the next tween.
        /// </summary>
        private int _currentBalance = 0;

        [Inject]
        public IVisualDataService VisualDataService { set { _visualDataService = value; } }

        [Inject]
        public IDataService DataService { set { _dataService = value; } }

        [Inject]
        public CustomColors CustomColors { set { _customColors = value; } }

        [Inject]
        public IPlayerCache PlayerCache { set { _playerCache = value; } }

        [Inject]
        public ITween<int> BalanceTweener { set { _balanceTweener = value; } }

        public bool Active { get { return _active; } set { _active = value; } }

        public Source.Core.WebServices.Data.Weapon Weapon { get { return _weapon; } }

        public Image WeaponCardImage => _cardView.WeaponCardImage;

        /// <summary>
        /// These checks only log. SetCardTint calls _cardView without a null check, so the card
        /// view must be hooked up in the inspector.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_familyNameBar == null)
            {
                LogError("_familyNameBar has not been hooked up in the inspector!");
            }

            if (_cardView == null)
            {
                LogError("_cardView has not been hooked up in the inspector!");
            }
        }

        /// <summary>
        /// Runs after injection and only logs missing services. _playerCache and _balanceTweener
        /// are not checked here, and TweenBalance uses _balanceTweener whenever _modBalance is
        /// assigned.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_visualDataService == null)
            {
                LogError("injection failed, IVisualDataService is null.");
            }

            if (_dataService == null)
            {
                LogError("injection failed, reference to IDataService is null.");
            }

            if (_customColors == null)
            {
                LogError("injection failed, CustomColors is null!");
            }
        }

        /// <summary>
        /// Drops the card view's sprite when the card is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_cardView != null)
            {
                _cardView.ClearSprite();
            }
        }

        /// <summary>
        /// Only the alpha channel is changed, so the rarity hues from SetRarity are kept. SetRarity
        /// replaces whole colours, including alpha, so this must be called after SetWeapon or the
        /// tint is lost.
        /// </summary>
        public void SetCardTint(bool isOwned)
        {
            _cardView.SetCardTint(isOwned);

            if (_trihexGlow != null)
            {
                Color glowColor = _trihexGlow.color;
                // Unowned glow and stroke drop to 0.2 alpha (DesaturationStrength). Owned restores
                // them to full opacity.
                glowColor.a = isOwned == true ? 1.0f : DesaturationStrength;
                _trihexGlow.color = glowColor;
            }

            if (_cardStroke != null)
            {
                Color cardStroke = _cardStroke.color;
                cardStroke.a = isOwned == true ? 1.0f : DesaturationStrength;
                _cardStroke.color = cardStroke;
            }

            // Unowned example: the mod name and the rare, epic and legendary effect combos go to
            // 0.31 alpha, while the glow and stroke go to 0.2.
            float lockedAlpha = isOwned == true ? 1.0f : 0.31f;

            if (_weaponModName != null)
            {
                Color modName = _weaponModName.color;
                modName.a = lockedAlpha;
                _weaponModName.color = modName;
            }

            if (_rareGlowEffectCombo != null)
            {
                _rareGlowEffectCombo.SetAlpha(lockedAlpha);
            }

            if (_epicGlowEffectCombo != null)
            {
                _epicGlowEffectCombo.SetAlpha(lockedAlpha);
            }

            if (_legendaryGlowEffectCombo != null)
            {
                _legendaryGlowEffectCombo.SetAlpha(lockedAlpha);
            }

            if (_dropCounter != null)
            {
                _dropCounter.SetWeaponOwnedState(isOwned);
            }
        }

        public void Display(bool show = true)
        {
            gameObject.SetActive(show);
        }

        /// <summary>
        /// Looks the weapon up by ID in the data service. If none is found, it logs and leaves the
        /// card showing whatever it had before.
        /// </summary>
        public void SetWeapon(int id)
        {
            Weapon weapon = _dataService.GetWeapon(id);

            if (weapon != null)
            {
                SetWeapon(weapon);
            }
            else
            {
                LogError("Unable to find Weapon with ID: {0}", id);
            }
        }

        public void SetWeapon(Weapon weapon)
        {
            // A null weapon is ignored, and the card keeps its previous contents.
            if (weapon == null)
            {
                return;
            }

            // Clearing first switches off every rarity's glow objects and releases any earlier
            // legendary effect, so only the new weapon's effects remain on.
            Clear();

            _weapon = weapon;

            string name = weapon.Name;
            string familyName = null;

            // Without a weapon type, familyName stays null and the family label is set to null
            // text.
            if (_weapon.WeaponType != null)
            {
                familyName = weapon.WeaponType.Name;
            }

            if (_cardView != null)
            {
                _cardView.SetWeapon(_weapon);
            }

            // Only legendary weapons fetch visual data. It is stored even when there is no card
            // effect, so Clear still calls ReleaseCardEffect, with a null _specialEffect in that
            // case.
            if (_visualDataService != null && weapon.RarityID == Rarity.Legendary)
            {
                _weaponVisualData = _visualDataService.GetWeapon(_weapon.ID);

                if (_weaponVisualData != null && string.IsNullOrEmpty(_weaponVisualData.CardEffect) == false)
                {
                    // The asset arrives through OnLegendaryEffectLoaded. Until that runs,
                    // _specialEffect stays null.
                    _visualDataService.GetAsset<GameObject>(_weaponVisualData, AssetType.CardEffect, OnLegendaryEffectLoaded);
                }
            }

            SetRarity(_weapon.RarityID);

            if (_weaponFamilyName != null)
            {
                _weaponFamilyName.text = familyName;
            }

            if (_weaponModName != null)
            {
                _weaponModName.text = name;
            }

            // The craft icon shows only when the rarity ID is above 0, a recipe exists for the
            // weapon and the player cache reports it can be crafted. Otherwise the icon is hidden.
            if (_playerCache != null && _modCraftIcon != null)
            {
                var recipe = _dataService.GetWeaponRecipe(weapon.ID);
                SetCraftable(weapon.RarityID > 0 && recipe != null && _playerCache.CanCraftWeapons(recipe));
            }
        }

        /// <summary>
        /// Gets a palette for the rarity from WeaponUtils and paints each assigned image and label
        /// with its matching entry. The mod stroke reuses the trihex stroke colour. Then it enables
        /// the glow objects for that rarity.
        /// </summary>
        private void SetRarity(int rarityID)
        {
            WeaponCardPalette colours = WeaponUtils.RarityToColorPalette(_customColors, _logger, rarityID);

            if (_trihexBackground != null)
            {
                _trihexBackground.color = colours.TriHexBackground;
            }

            if (_weaponFamilyName != null)
            {
                _weaponFamilyName.color = colours.WeaponName;
            }

            if (_weaponModName != null)
            {
                _weaponModName.color = colours.ModName;
            }

            if (_cardStroke != null)
            {
                _cardStroke.color = colours.Stroke;
            }

            if (_trihexStroke != null)
            {
                _trihexStroke.color = colours.TriHexStroke;
            }

            if (_trihexGlow != null)
            {
                _trihexGlow.color = colours.TriHexGlow;
            }

            if (_familyNameBar != null)
            {
                _familyNameBar.color = colours.NameBar;
            }

            if (_modBackground != null)
            {
                _modBackground.color = colours.CounterTriHexBackground;
            }

            if (_modStroke != null)
            {
                _modStroke.color = colours.TriHexStroke;
            }

            GameObject[] rarityEffects = null;

            switch (rarityID)
            {
                // Common and Basic share the same glow objects.
                case Rarity.Common:
                case Rarity.Basic:
                    rarityEffects = _commonGlowEffects;
                    break;

                case Rarity.Rare:
                    rarityEffects = _rareGlowEffects;
                    break;

                case Rarity.Epic:
                    rarityEffects = _epicGlowEffects;
                    break;

                case Rarity.Legendary:
                    rarityEffects = _legendaryGlowEffects;
                    break;

                default:
                    // For an unknown rarity, rarityEffects stays null, so SetEffects below does
                    // nothing and no glow is shown.
                    _logger.LogError("Unsupported rarity ID: " + rarityID);
                    break;
            }

            // Only switches effects on. Other rarities' effects were already switched off by Clear
            // at the start of SetWeapon.
            SetEffects(rarityEffects, true);
        }

        /// <summary>
        /// Sets the balance immediately, with no animation. It also becomes the start point for the
        /// next SetNewBalance tween.
        /// </summary>
        public void SetAmount(int weaponAmount)
        {
            _currentBalance = weaponAmount;

            if (_modBalance != null)
            {
                _modBalance.text = _currentBalance.GetIntStringFromLUT();
            }
        }

        /// <summary>
        /// Runs as a coroutine on this component, so the card's GameObject must be active for Unity
        /// to start it.
        /// </summary>
        public void SetNewBalance(int newTotal)
        {
            StartCoroutine(TweenBalance(newTotal));
        }

        /// <summary>
        /// Steps the tweener once per frame and writes its value to the label. After the loop it
        /// stops the tweener and writes the exact target. For example, from 5 to 12 the label ends
        /// on 12, and _currentBalance becomes 12 for the next call.
        /// </summary>
        private IEnumerator TweenBalance(int newTotal)
        {
            if (_modBalance != null)
            {
                _balanceTweener.Start(_currentBalance, newTotal, EasingTypes.CubicOut, TweenDuration);

                while (_balanceTweener.State == TweenState.Stop)
                {
                    _modBalance.text = _balanceTweener.Value.GetIntStringFromLUT();
                    yield return null;
                    _balanceTweener.Update();
                }

                _balanceTweener.Stop();
                _modBalance.text = newTotal.GetIntStringFromLUT();
                _currentBalance = newTotal;
            }
        }

        public void SetCraftable(bool craftable)
        {
            if (_modCraftIcon != null)
            {
                _modCraftIcon.enabled = craftable;
            }
        }

        /// <summary>
        /// A gain of 0 hides the label; otherwise it shows, for example, 3 as "+3". It is green
        /// when hasEnough is true and red when false.
        /// </summary>
        public void SetModGain(int gain, bool hasEnough)
        {
            if (_modGain != null)
            {
                _modGain.enabled = gain != 0;
                _modGain.text = "+" + gain;
                _modGain.color = hasEnough ? _customColors.GreenModStat : _customColors.RedModStat;
            }
        }

        /// <summary>
        /// Works like SetModGain for cost: 0 hides the label, and 4 shows as "-4". The colour comes
        /// from UpdateCostColour.
        /// </summary>
        public void SetModCostColor(int cost, bool hasEnough)
        {
            if (_modCost != null)
            {
                _modCost.enabled = cost != 0;
                _modCost.text = "-" + cost;
                UpdateCostColour(hasEnough);
            }
        }

        /// <summary>
        /// Lets the cost colour change when ingredient availability changes, without rewriting the
        /// cost text.
        /// </summary>
        internal void UpdateCostColour(bool hasIngredients)
        {
            if (_modCost != null)
            {
                _modCost.color = hasIngredients ? _customColors.GreenModStat : _customColors.RedModStat;
            }
        }

        /// <summary>
        /// Empties only the cost and gain text. The enabled state and colours stay as they were.
        /// </summary>
        public void ClearValues()
        {
            if (_modCost != null)
            {
                _modCost.text = string.Empty;
            }

            if (_modGain != null)
            {
                _modGain.text = string.Empty;
            }
        }

        #region IPoolable implementation

        /// <summary>
        /// Pool spawn hook: marks the card active and shows its GameObject.
        /// </summary>
        public void Create()
        {
            _active = true;

            if (gameObject != null)
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Pool return hook: hides the card, then clears its effects and sprite. _weapon and the
        /// label texts are kept until the next SetWeapon.
        /// </summary>
        public void Release()
        {
            _active = false;

            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }

            Clear();
        }

        #endregion IPoolable implementation

        /// <summary>
        /// Switches off all four rarity glow arrays and releases the legendary effect, if one was
        /// requested. Then it clears the card view's sprite.
        /// </summary>
        private void Clear()
        {
            SetEffects(_commonGlowEffects, false);
            SetEffects(_rareGlowEffects, false);
            SetEffects(_epicGlowEffects, false);
            SetEffects(_legendaryGlowEffects, false);

            if (_weaponVisualData != null)
            {
                _visualDataService.ReleaseCardEffect(_weaponVisualData, _specialEffect);
                _weaponVisualData = null;
                _specialEffect = null;
            }

            if (_cardView != null)
            {
                _cardView.ClearSprite();
            }
        }

        /// <summary>
        /// Null arrays and null entries are skipped, so partly filled inspector arrays are fine.
        /// </summary>
        private static void SetEffects(GameObject[] rarityEffects, bool active)
        {
            if (rarityEffects != null)
            {
                for (int i = 0; i < rarityEffects.Length; i++)
                {
                    if (rarityEffects[i] != null)
                    {
                        rarityEffects[i].SetActive(active);
                    }
                }
            }
        }

        internal void ClearWeaponImage()
        {
            if (_cardView != null)
            {
                _cardView.ClearSprite();
            }
        }

        /// <summary>
        /// Instantiates the loaded prefab as a child of the effect root. If the root or the prefab
        /// is null, nothing is created and _specialEffect stays null.
        /// </summary>
        private void OnLegendaryEffectLoaded(GameObject prefab)
        {
            if (_cardEffectPrefabRoot != null && prefab != null)
            {
                _specialEffect = Instantiate(prefab, _cardEffectPrefabRoot);
            }
        }
    }
}
