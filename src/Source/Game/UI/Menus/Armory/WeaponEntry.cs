/*
 * Drives one pooled weapon row in the armory list. SetWeapon reads the weapon's type, the player's
 * copy of that type and the player's level to decide whether the row is unlocked, level-locked or
 * blueprint-locked. It then fills the matching layout and starts loading a 3D model, plus a
 * material when the weapon is not shown as a blueprint. Maximizing sets animator flags, shows
 * stats and XP when unlocked, and makes the model weave. Button presses are raised as events, and
 * they are suppressed while a sideways drag rotates the model. Vertical drags are passed to the
 * scroll callbacks given through HookScrollDrag. Release hands the same loaded assets back to the
 * resource service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using Source.Core.Audio;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;

using Source.Game.Atlases;
using Source.Game.Settings;
using Source.Game.Data;

using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class WeaponEntry : MonoPoolable, IInitialize, ISelectionEntry, IDragHandler, IBeginDragHandler, IEndDragHandler, IEventSystemHandler
    {
        /// <summary>
        /// Format strings: the first takes the required level, and the second takes blueprints
        /// collected and blueprints needed.
        /// </summary>
        private const string LevelRequiredText = "LEVEL {0} REQUIRED";
        private const string BlueprintsText = "{0}/{1} BLUEPRINTS";
        private const string MaximizedParam = "Open";
        private const string WeaponInfoToggleParam = "WeaponInfo";
        private const string LevelLockedParam = "LevelLocked";
        private const string BlueprintLockedParam = "BlueprintLocked";

        /// <summary>
        /// Hashed once per type so each trigger call avoids hashing the string again.
        /// </summary>
        private static readonly int ForceOpenHash = Animator.StringToHash("ForcedOpen");

        #region Events
        /// <summary>
        /// Raised from the button PointerDown handlers, which raise nothing while the model is
        /// being rotated by a drag.
        /// </summary>
        public delegate void WeaponEntrySelectedHandler(WeaponEntry entry);
        public event WeaponEntrySelectedHandler EntrySelected;
        public event WeaponEntrySelectedHandler EditModSelected;
        public event WeaponEntrySelectedHandler EquipSelected;
        public event WeaponEntrySelectedHandler StatsToggleSelected;
        #endregion

        #region Services
        private IVisualDataService _visualDataService;
        #endregion

        #region Dependency Injection
        [Inject]
        public IVisualDataService VisualDataService { set { _visualDataService = value; } }

        [Inject]
        private IDataService DataService { set { _dataService = value; } }

        [Inject]
        private Source.Core.Caches.IPlayerCache PlayerCache { set { _playerCache = value; } }

        [Inject]
        public IRankAtlas RankAtlas { set { _rankAtlas = value; } }

        [Inject]
        public IAudioService AudioService { get; set; }

        [Inject]
        public IResourceService ResourceService { set { _resourceService = value; } }
        #endregion

        #region UI
        [Header("Common Elements")]
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private PressedButton _maximizeToggleButton;

        // Animator used for general state transitions (maximized, weapon info)
        [SerializeField] private Animator _animator;
        [SerializeField] private AudioEvent _selectedAudioEvent;
        [SerializeField] private GameSettings _gameSettings;
        [SerializeField] private Image _weaponImage;

        [Header("Locked Layout")]
        [SerializeField] private GameObject _lockedLayout;
        [SerializeField] private TMP_Text _lockedWeaponText;
        [SerializeField] private TMP_Text _lockedDetailText;
        [SerializeField] private Transform _lockedWeaponLocator;
        [SerializeField] private Image _lockedIcon;
        [SerializeField] private Slider _blueprintSlider;

        [Header("Unlocked Layout")]
        [SerializeField] private GameObject _unlockedLayout;
        [SerializeField] private PressedButton _editModButton;
        [SerializeField] private PressedButton _editModButtonAlt;
        [SerializeField] private EquipButton _equipButton;
        [SerializeField] private TMP_Text _weaponName;
        [SerializeField] private TMP_Text _weaponFamilyName;
        [SerializeField] private WeaponXPView _xpView;
        [SerializeField] private WeaponCard _cardView;
        [SerializeField] private PressedButton _statsToggleButton;
        [SerializeField] private WeaponStatsView _statsView;
        [SerializeField] private Transform _unlockedWeaponLocator;
        [SerializeField] private TMP_Text[] _inventoryItems;
        [SerializeField] private Image[] _weaponInventoryIcons;
        #endregion

        #region Private Data
        private Source.Core.WebServices.IDataService _dataService;

        private Source.Core.Caches.IPlayerCache _playerCache;
        private bool _isMaximized;
        
        /// <summary>
        /// The three lock and ownership flags are set only in SetWeapon. They choose the layout,
        /// which assets LoadWeapon and Release use, and whether stats and XP react to maximizing.
        /// </summary>
        private bool _isLevelLocked;
        /// <summary>
        /// Stays null until LoadWeapon has finished instantiating the prefab.
        /// </summary>
        private MenuAvatarWeapon _weaponModel;
        private int _weaponID;
        private WeaponType _weaponType;
        private bool _isStatsToggled;
        /// <summary>
        /// Instantiated copy of the loaded material, assigned to the model and later passed to
        /// ReleaseAsset.
        /// </summary>
        private Material _weaponMaterial;
        private IRankAtlas _rankAtlas;
        private IResourceService _resourceService;
        private WeaponVisualData _weaponVisualData;
        private bool _isBlueprintLocked;
        /// <summary>
        /// True only while a sideways drag on a maximized row is rotating the model; OnEndDrag
        /// clears it.
        /// </summary>
        private bool _dragging;
        private bool _isOwned;
        #endregion

        #region Scroll Callbacks
        /// <summary>
        /// Drag callbacks of the owning list. The drag handlers call them without a null check, so
        /// HookScrollDrag must run before the first drag.
        /// </summary>
        private Action<PointerEventData> _scrollListOnBeginDrag;
        private Action<PointerEventData> _scrollListOnDrag;
        private Action<PointerEventData> _scrollListOnEndDrag;
        #endregion

        #region Properties
        public bool IsMaximized { get { return _isMaximized; } }
        public int WeaponID { get { return _weaponID; } }
        public RectTransform RectTransform { get { return _rectTransform; } }
        public bool Dragging { get { return _dragging; } }
        #endregion

        /// <summary>
        /// Wires each button's PointerDown to its handler. Missing references are logged with the
        /// object name rather than thrown, so a badly set up prefab still loads.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_maximizeToggleButton != null)
            {
                _maximizeToggleButton.PointerDown += OnEntrySelected;
            }
            else
            {
                LogError("_button not set! GameObject: {0}", name);
            }

            if (_editModButton != null)
            {
                _editModButton.PointerDown += OnEditModSelected;
            }
            else
            {
                LogError("_editModButton not set! GameObject: {0}", name);
            }

            if (_editModButtonAlt != null)
            {
                _editModButtonAlt.PointerDown += OnEditModSelected;
            }
            else
            {
                LogError("_editModButtonAlt not set! GameObject: {0}", name);
            }

            if (_equipButton != null)
            {
                _equipButton.PointerDown += OnEquipSelected;
            }
            else
            {
                LogError("_equipButton not set! GameObject: {0}", name);
            }

            if (_statsToggleButton != null)
            {
                _statsToggleButton.PointerDown += OnStatsToggled;
            }
            else
            {
                LogError("_statsToggleButton not set! GameObject: {0}", name);
            }

            if(_xpView == null)
            {
                LogError("_xp not set! GameObject: {0}", name);
            }

            if(_lockedIcon == null)
            {
                LogError("_lockedIcon not set! GameObject: {0}", name);
            }

            if(_blueprintSlider == null)
            {
                LogError("_blueprintSlider not set! GameObject: {0}", name);
            }

            if(_weaponInventoryIcons == null)
            {
                LogError("_weaponInventoryIcons not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Only reports which injected services and settings are missing; it does not fail or
        /// disable the row.
        /// </summary>
        public void Initialize()
        {
            if (_visualDataService == null)
            {
                LogError("_visualDataService is null");
            }

            if (_dataService == null)
            {
                LogError("_dataService is null");
            }

            if (_playerCache == null)
            {
                LogError("_playerCache is null");
            }

            if (_resourceService == null)
            {
                LogError("Resource service not injected!");
            }

            if(_gameSettings == null)
            {
                LogError("game settings not injected!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_maximizeToggleButton != null)
            {
                _maximizeToggleButton.PointerDown -= OnEntrySelected;
            }

            if (_editModButton != null)
            {
                _editModButton.PointerDown -= OnEditModSelected;
            }

            if (_editModButtonAlt != null)
            {
                _editModButtonAlt.PointerDown -= OnEditModSelected;
            }

            if (_equipButton != null)
            {
                _equipButton.PointerDown -= OnEquipSelected;
            }

            _visualDataService = null;
            _dataService = null;
            _playerCache = null;
            _rankAtlas = null;
            _resourceService = null;
            _gameSettings = null;
        }

        /// <summary>
        /// Does nothing unless the weapon, its WeaponType and the player cache are present and
        /// WeaponTypeID is positive.
        /// </summary>
        public void SetWeapon(Weapon weapon)
        {
            if (weapon != null && weapon.WeaponType != null && _playerCache != null)
            {
                _weaponID = weapon.ID;

                _weaponVisualData = _visualDataService.GetWeapon(_weaponID);

                if (weapon.WeaponTypeID > 0)
                {
                    _weaponType = _dataService.GetWeaponType(weapon.WeaponTypeID);
                    var playerWeaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
                    var currentWeaponType = _dataService.GetWeaponType(weapon.WeaponTypeID);
                    // A missing weapon type counts as level 0, which never exceeds the player's
                    // level.
                    int weaponLevelID = _weaponType?.LevelID ?? 0;

                    _isOwned = playerWeaponType != null && playerWeaponType.IsOwned;
                    // Example: a weapon type at level 10 and a player profile at level 8 gives
                    // level-locked.
                    _isLevelLocked = weaponLevelID > _playerCache.UserData.Profile.LevelID;

                    // Locked when the player has no record of the type, or when fewer blueprints
                    // are collected than needed. For example, 3 of 5 is locked and 5 of 5 is not.
                    _isBlueprintLocked = playerWeaponType == null || currentWeaponType == null || playerWeaponType.BluePrintsCollected < currentWeaponType.BlueprintsNeeded;

                    // Card data
                    if (_cardView != null)
                    {
                        _cardView.SetWeapon(weapon);
                    }

                    // Owned rows always use the unlocked layout. Otherwise at least one lock flag
                    // is true here, so exactly one branch runs, and level lock takes priority over
                    // blueprint lock.
                    if (_isOwned || (!_isLevelLocked && !_isBlueprintLocked))
                    {
						SetUnlockedLayout(weapon, playerWeaponType);
                    }
                    else if(_isLevelLocked)
                    {
						SetLockedLayout(weapon, _weaponType, playerWeaponType, weaponLevelID);
                    }
                    else if(_isBlueprintLocked)
                    {
						SetBlueprintLockedLayout(weapon, _weaponType, playerWeaponType, weaponLevelID);
                    }

                    // The model loads over later frames while the outline sprite arrives through a
                    // callback, so the row can be shown before either finishes.
                    StartCoroutine(LoadWeapon());
                    _visualDataService.GetWeaponAsset<Sprite>(weapon.ID, AssetType.Outline, OnWeaponInventoryAssetLoaded);
                }
            }
        }

        /// <summary>
        /// Collapses or expands the row. Resetting ForcedOpen stops a trigger left pending by
        /// ForceMaximized from reopening the row after this call.
        /// </summary>
        public void SetMaximized(bool isMaximized)
        {
            _statsView.gameObject.SetActive(true);

            if (_animator != null)
            {
                _animator.SetBool(MaximizedParam, isMaximized);
                _animator.ResetTrigger(ForceOpenHash);
            }


            // Stats and XP belong only to the unlocked layout, so locked rows change only the
            // animator and the model.
            if (_isOwned || (!_isLevelLocked && !_isBlueprintLocked))
            {
                // Force the stats to be shown
                SetStats(true);
                    _xpView.Tween(isMaximized);
            }

            // Stored after the animator update. LoadWeapon reads it when the model arrives, so a
            // row maximized before loading finishes still starts weaving.
            _isMaximized = isMaximized;

            if (_weaponModel != null)
            {
                if (_isMaximized)
                {
                    _weaponModel.StartWeaving();
                }
                else
                {
                    _weaponModel.StopWeaving();
                }
            }
        }

        /// <summary>
        /// Opens the row through the ForcedOpen trigger as well as the Open bool. Unlike
        /// SetSelected, it does not collapse other rows.
        /// </summary>
        public void ForceMaximized()
        {
            _statsView.gameObject.SetActive(true);

            if (_animator != null)
            {
                _animator.SetTrigger(ForceOpenHash);
                _animator.SetBool(MaximizedParam, true);
            }

            if (_isOwned || (!_isLevelLocked && !_isBlueprintLocked))
            {
                // Force the stats to be shown
                SetStats(true);
                _xpView.Tween(true);
            }

            _isMaximized = true;

            if (_weaponModel != null)
            {
                _weaponModel.StartWeaving();
            }
        }

        /// <summary>
        /// Records the toggle and drives the animator and the stat sliders. The sliders are tweened
        /// only when the row is neither level-locked nor blueprint-locked.
        /// </summary>
        public void SetStats(bool visible)
        {
            _isStatsToggled = visible;

            if (_animator != null)
            {
                // The animator bool is the inverse of visibility, so showing stats sets WeaponInfo
                // to false.
                _animator.SetBool(WeaponInfoToggleParam, !_isStatsToggled);
            }

            if (_statsView != null && !_isLevelLocked && !_isBlueprintLocked)
            {
                _statsView.TweenSliders(_isStatsToggled);
            }
        }

        public void SetEquipped(bool equipped)
        {
            if (_equipButton != null)
            {
                _equipButton.SetEquipped(equipped);
            }
        }

        /// <summary>
        /// Runs when the pool hands out this row. It clears the open and stats state and all
        /// animator flags, so nothing carries over from the row's last weapon.
        /// </summary>
        public override void Create()
        {
            base.Create();

            // Reset visual flags
            _isMaximized = false;
            _isStatsToggled = false;

            if (_animator != null && _animator.runtimeAnimatorController != null)
            {
                _animator.SetBool(MaximizedParam, false);
                _animator.SetBool(WeaponInfoToggleParam, false);
                _animator.SetBool(LevelLockedParam, false);
                _animator.SetBool(BlueprintLockedParam, false);
            }
        }

        /// <summary>
        /// Returns assets to the resource service under the same condition LoadWeapon used to
        /// choose them: model prefab and material, or blueprint prefab only. The outline is
        /// released using the first inventory icon's sprite, which OnWeaponInventoryAssetLoaded
        /// gave to every icon.
        /// </summary>
        public override void Release()
        {
            base.Release();

            if (_weaponVisualData != null)
            {
                // Weapon model and material
                if (_isOwned || !_isBlueprintLocked || _isLevelLocked)
                {
                    _resourceService.ReleaseAsset<Material>(_weaponVisualData.MaterialHighResIBL, _weaponMaterial);
                    _resourceService.ReleaseAsset<MenuAvatarWeapon>(_weaponVisualData.MenuPrefab, _weaponModel);
                }
                else
                {
                    _resourceService.ReleaseAsset<MenuAvatarWeapon>(_weaponVisualData.BlueprintPrefab, _weaponModel);
                }
                
                // Outline
                _resourceService.ReleaseAsset<Sprite>(_weaponVisualData.Outline, _weaponInventoryIcons[0].sprite);
            }
        }

        /// <summary>
        /// Stores the owning list's drag delegates, which the drag handlers forward to when the
        /// drag is not rotating the model.
        /// </summary>
        public void HookScrollDrag(Action<PointerEventData> cacheOnBeginDrag, Action<PointerEventData> cacheOnDrag, Action<PointerEventData> cacheOnEndDrag)
        {
            _scrollListOnBeginDrag = cacheOnBeginDrag;
            _scrollListOnDrag = cacheOnDrag;
            _scrollListOnEndDrag = cacheOnEndDrag;
        }

        #region Private Methods
        /// <summary>
        /// playerWeaponType is never null here, because both ownership and not being
        /// blueprint-locked require a player record, so SetXP can read it directly.
        /// </summary>
        private void SetUnlockedLayout(Weapon weapon, PlayerWeaponType playerWeaponType)
        {
            // Visuals
            if(_lockedLayout != null)
            {
                _lockedLayout.SetActive(false);
            }

            if(_unlockedLayout != null)
            {
                _unlockedLayout.SetActive(true);
            }

            if(_weaponFamilyName != null)
            {
                _weaponFamilyName.text = weapon.WeaponType.Name;
            }

            if (_weaponName != null)
            {
                _weaponName.text = weapon.Name;
            }

            if(_weaponImage != null)
            {
                // The shared image is moved under the unlocked locator and its transform reset.
                // The locked layouts move the same object to their own locator.
                _weaponImage.transform.SetParent(_unlockedWeaponLocator);
                _weaponImage.transform.Reset();
            }


            // Inventory changes
            var weaponRarityCounts = _playerCache.GetPlayerWeaponTotals(weapon.WeaponTypeID);
            int invLength = _inventoryItems.Length;

            // Counts are written only when the player's rarity totals match the number of text
            // slots; otherwise all slots keep their old text.
            if(weaponRarityCounts.Count == invLength)
            {
                // Sort the items by rarity
                weaponRarityCounts.Sort((x, y) => x.RarityID.CompareTo(y.RarityID));
                // After sorting by RarityID in ascending order, slot i shows the i-th lowest
                // rarity. For example, 2 of a possible 4 mods shows as "2/4".
                for(int i = 0; i < invLength; ++i)
                {
                    var item = _inventoryItems[i];
                    var weaponRarity = weaponRarityCounts[i];
                    if(item != null)
                    {
                        item.text = weaponRarity.Count + "/" + weaponRarity.MaxNumberOfMods;
                    }
                }
            }
            else
            {
                _logger.LogError("Count mismatch for weapon type ID: {0} Count: {1}", weapon.WeaponTypeID, invLength);
            }

            if(_statsView != null)
            {
                _statsView.SetWeapon(weapon, true);
            }

            if(_xpView != null)
            {
                _xpView.Init(_weaponType);
                _xpView.SetXP(playerWeaponType.LevelID, playerWeaponType.XP);
            }
        }
        
        /// <summary>
        /// Shows the locked layout for a row the player's level does not reach. The level-locked
        /// details are filled only when _isLevelLocked is set, which SetWeapon's branch guarantees.
        /// </summary>
        private void SetLockedLayout(Weapon weapon, WeaponType weaponType, PlayerWeaponType playerWeaponType, int levelRequired)
        {

            // Visuals
            if (_unlockedLayout != null)
            {
                _unlockedLayout.SetActive(false);
            }

            if (_lockedLayout != null)
            {
                _lockedLayout.SetActive(true);
            }

            if (_lockedWeaponText != null)
            {
                _lockedWeaponText.text = weapon.WeaponType.Name;
            }


            if (_weaponImage != null)
            {
                _weaponImage.transform.SetParent( _lockedWeaponLocator);
                _weaponImage.transform.Reset();
            }

            if (_isLevelLocked)
            {
                if (_animator != null)
                {
                    _animator.SetBool(LevelLockedParam, true);
                }

                if (_lockedDetailText != null)
                {
                    _lockedDetailText.text = string.Format(LevelRequiredText, levelRequired);
                }
                
                if(_lockedIcon != null)
                {
                    // The rank atlas is looked up by the required level to give the icon shown
                    // next to the requirement.
                    _lockedIcon.sprite = _rankAtlas.GetSprite(levelRequired);
                }
            }
        }

        /// <summary>
        /// Shows the locked layout with blueprint progress for a row that is below neither the
        /// level requirement nor owned.
        /// </summary>
        private void SetBlueprintLockedLayout(Weapon weapon, WeaponType weaponType, PlayerWeaponType playerWeaponType, int levelRequired)
        {
            // Visuals
            if (_unlockedLayout != null)
            {
                _unlockedLayout.SetActive(false);
            }

            if (_lockedLayout != null)
            {
                _lockedLayout.SetActive(true);
            }

            if (_lockedWeaponText != null)
            {
                _lockedWeaponText.text = weapon.WeaponType.Name;
            }

            if (_weaponImage != null)
            {
                _weaponImage.transform.SetParent(_lockedWeaponLocator);
                _weaponImage.transform.Reset();
            }

            if (_isBlueprintLocked)
            {
                // With no player record, progress counts as zero collected.
                int blueprintsCollected = playerWeaponType?.BluePrintsCollected ?? 0;

                if (_animator != null)
                {
                    _animator.SetBool(BlueprintLockedParam, true);
                }

                if (_lockedDetailText != null)
                {
                    _lockedDetailText.text = string.Format(BlueprintsText, blueprintsCollected, weaponType.BlueprintsNeeded);
                }

                if (_blueprintSlider != null)
                {
                    // Fill ratio of collected to needed. For example, 3 of 5 blueprints gives 0.6
                    // and the text "3/5 BLUEPRINTS".
                    _blueprintSlider.value = blueprintsCollected / (float)weaponType.BlueprintsNeeded;
                }
            }
        }

        /// <summary>
        /// Loads, caches and instantiates the menu model, then applies the material, the lock tint
        /// and the weave state. The model is always parented under the unlocked locator.
        /// </summary>
        private IEnumerator LoadWeapon()
        {
            AssetBundleLoadAsyncOperation<Material> materialOperation = null;
            AssetBundleLoadAsyncOperation<GameObject> prefabOperation;

            // The full model and material are loaded for owned, not blueprint-locked or
            // level-locked rows. Only a row that is blueprint-locked, not level-locked and not
            // owned gets the blueprint prefab without a material.
            if (_isOwned || !_isBlueprintLocked || _isLevelLocked)
            {
                prefabOperation = _resourceService.GetAsset<GameObject>(_weaponVisualData.AssetBundleName, _weaponVisualData.MenuPrefab);
                materialOperation = _resourceService.GetAsset<Material>(_weaponVisualData.AssetBundleName, _weaponVisualData.MaterialHighResIBL);
            }
            else
            {
                prefabOperation = _resourceService.GetAsset<GameObject>(_weaponVisualData.AssetBundleName, _weaponVisualData.BlueprintPrefab);
            }
            
            // The prefab is awaited first and the material second, and the material only when one
            // was requested.
            yield return prefabOperation;

            if(materialOperation != null)
            {
                yield return materialOperation;
            }

            // Cache!
            if (_isOwned || !_isBlueprintLocked || _isLevelLocked)
            {
                // Each asset is cached under the same key that Release later passes to
                // ReleaseAsset.
                _resourceService.CacheAsset<GameObject>(_weaponVisualData.MenuPrefab, prefabOperation.Asset);
                _resourceService.CacheAsset<Material>(_weaponVisualData.MaterialHighResIBL, materialOperation.Asset);
            }
            else
            {
                _resourceService.CacheAsset<GameObject>(_weaponVisualData.BlueprintPrefab, prefabOperation.Asset);
            }
            
            // Each call creates a new model instance under the locator.
            var weaponInstance = UnityEngine.Object.Instantiate<GameObject>(prefabOperation.Asset);
            var modelTransform = weaponInstance.transform;

            modelTransform.SetParent(_unlockedWeaponLocator, false);

            _weaponModel = weaponInstance.GetComponent<MenuAvatarWeapon>();
            _weaponModel.Show(true);

            float delayTime = _gameSettings.MenuSettings.ArmorySettings.WeaponResetDelay;
            float resetDuration = _gameSettings.MenuSettings.ArmorySettings.WeaponResetTime;
            // Passes the armory's reset delay and reset duration from game settings to the model.
            _weaponModel.UpdateReleaseTime(delayTime, resetDuration);

            if(materialOperation != null)
            {
                // A copy is assigned so that tinting the model does not change the shared loaded
                // material.
                _weaponMaterial = UnityEngine.Object.Instantiate<Material>(materialOperation.Asset);
                _weaponModel.SetMaterial(_weaponMaterial);
                
                // Only unowned level-locked rows get the locked color. Blueprint-only rows have no
                // material, so they never reach this tint.
                if(!_isOwned && _isLevelLocked)
                {
                    var color = _gameSettings.MenuSettings.ArmorySettings.LevelLockedColor;
                    _weaponModel.SetLockedColor(color);
                }
            }

            // Matches the weave state to whatever open state the row reached while loading.
            if (_isMaximized)
            {
                _weaponModel.StartWeaving();
            }
            else
            {
                _weaponModel.StopWeaving();
            }
        }

        /// <summary>
        /// One outline sprite fills every inventory icon slot; null slots are skipped.
        /// </summary>
        private void OnWeaponInventoryAssetLoaded(Sprite asset)
        {
            for(int i = 0; i < _weaponInventoryIcons.Length; ++i)
            {
                if(_weaponInventoryIcons[i] != null)
                {
                    _weaponInventoryIcons[i].sprite = asset;
                }
            }
        }

        /// <summary>
        /// Ignored while rotating the model or when already open, so this button only ever asks to
        /// open the row.
        /// </summary>
        private void OnEntrySelected()
        {
            if (!_dragging && !_isMaximized)
            {
                EntrySelected?.Invoke(this);

                AudioService.Play(_selectedAudioEvent);
            }
        }

        /// <summary>
        /// The edit-mod, equip and stats handlers differ from entry selection in that they also
        /// fire while the row is open.
        /// </summary>
        private void OnEditModSelected()
        {
            if (!_dragging)
            {
                EditModSelected?.Invoke(this);
            }
        }

        private void OnEquipSelected()
        {
            if (!_dragging)
            {
                EquipSelected?.Invoke(this);
            }
        }
        
        private void OnStatsToggled()
        {
            if (!_dragging)
            {
                StatsToggleSelected?.Invoke(this);
            }
        }
        #endregion

        // Scroll section
        #region IDragHandler
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Decides once per drag whether it rotates the model or scrolls the list; OnDrag keeps
            // to that choice.
            if (_isMaximized)
            {
                Vector2 dragDir = eventData.delta.normalized;
                float dot = Vector2.Dot(dragDir, Vector2.right);
                // A drag counts as sideways when its direction is within about 37 degrees of
                // horizontal, that is when the absolute dot product exceeds 0.8. A delta of (10,
                // 3) gives about 0.96 and rotates the model, while (3, 10) gives about 0.29 and
                // scrolls. A zero delta normalizes to zero and scrolls.
                bool sideDrag = (1f - Mathf.Abs(dot)) < 0.2f;

                if (sideDrag)
                {
                    _dragging = true;
                    _weaponModel.BeginVisualRotation(eventData.position);
                }
                else
                {
                    _scrollListOnBeginDrag(eventData);
                }
            }
            else
            {
                _scrollListOnBeginDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_isMaximized) // Only allow dragging when fully maximized.
            {
                // Only a drag that began as a sideways drag on the open row rotates the model;
                // everything else is forwarded to the list.
                if (_dragging)
                {
                    _weaponModel.DragVisualRotation(eventData.position);
                }
                else
                {
                    _scrollListOnDrag(eventData);
                }
            }
            else
            {
                _scrollListOnDrag(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Rotation ends only if it began. The list's end handler is called every time, which
            // clears its scrolling flag even after a rotation drag.
            if (_dragging)
            {
                _weaponModel.EndVisalRotation();
            }

            _dragging = false;

            _scrollListOnEndDrag(eventData);
        }
        #endregion
    }
}
