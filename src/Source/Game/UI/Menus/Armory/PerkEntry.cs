/*
 * One poolable row in the armory perk list. It works out whether a perk is locked, loads the
 * perk's 3D model and lets the player drag to rotate it. SetPerk reads the player's perk record
 * and level from IPlayerCache, chooses the locked or unlocked layout and animator flags, then
 * starts LoadPerk, which fetches and caches a prefab from IResourceService and parents an instance
 * under _perkLocator. Release returns the same assets, picked by the same three flags, so those
 * flags must stay unchanged between SetPerk and Release. Button presses surface as events carrying
 * this entry, and drags that do not rotate the model are handed to the delegates passed to
 * HookScrollDrag.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using Source.Core.AssetBundleServices;
using Source.Core.Caches;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.Data;
using Source.Game.Settings;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class PerkEntry : MonoPoolable, ISelectionEntry, IInitialize, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Format strings for the locked detail text; the placeholders are filled from perk.LevelID
        /// or from collected and required blueprint counts.
        /// </summary>
        private const string LevelRequiredText = "LEVEL {0} REQUIRED";
        private const string BlueprintsText = "{0}/{1} BLUEPRINTS";

        public event PerkSelectionHandler EntrySelected;
        public event PerkSelectionHandler EquipSelected;

        public delegate void PerkSelectionHandler(PerkEntry entry);

        /// <summary>
        /// Animator parameter names; the level and blueprint flags are only ever set to true, in
        /// SetPerk.
        /// </summary>
        private const string MaximizedParam = "Open";
        private const string WeaponInfoToggleParam = "WeaponInfo";
        private const string LevelLockedParam = "LevelLocked";
        private const string BlueprintLockedParam = "BlueprintLocked";

        [Inject]
        public IVisualDataService VisualDataService { set { _visualDataService = value; } }
        [Inject]
        public IPlayerCache PlayerCache { set { _playerCache = value; } }
        [Inject]
        public IResourceService ResourceService { set { _resourceService = value; } }
        [Inject]
        public GameSettings GameSettings { set { _gameSettings = value; } }

        [Header("Common Elements")]
        [SerializeField]
        private RectTransform _rectTransform;
        [SerializeField]
        private PressedButton _maximizeToggleButton;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Transform _perkLocator;

        [Header("Locked Layout")]
        [SerializeField]
        private GameObject _lockedLayout;
        [SerializeField]
        private TMP_Text _lockedDetailText;
        [SerializeField]
        private TMP_Text _lockedName;
        [SerializeField]
        private Slider _blueprintSlider;

        [Header("Unlocked Layout")]
        [SerializeField]
        private GameObject _unlockedLayout;
        [SerializeField]
        private CardView _cardView;
        [SerializeField]
        private TMP_Text _name;
        [SerializeField]
        private EquipButton _equipButton;

        private IVisualDataService _visualDataService;
        private IPlayerCache _playerCache;

        /// <summary>
        /// Set by SetPerk; LoadPerk and Release both read the lock and ownership flags to choose
        /// which assets to load and release.
        /// </summary>
        private int _perkID;
        private bool _isMaximized;
        private bool _isLevelLocked;
        private bool _isBlueprintLocked;

        private IResourceService _resourceService;
        private PerkVisualData _perkVisualData;
        private MenuAvatarWeapon _perkModel;
        private Material _perkMaterial;

        private bool _dragging;
        private IDataService _dataService;

        private bool _isOwned;

        /// <summary>
        /// Scroll-list drag callbacks supplied by HookScrollDrag; the drag handlers call them
        /// directly.
        /// </summary>
        private Action<PointerEventData> _scrollListOnBeginDrag;
        private Action<PointerEventData> _scrollListOnDrag;
        private Action<PointerEventData> _scrollListOnEndDrag;
        private GameSettings _gameSettings;

        /// <summary>
        /// Hashed once and shared by all entries; SetMaximized resets this trigger and
        /// ForceMaximized fires it.
        /// </summary>
        private static readonly int ForceOpenHash = Animator.StringToHash("ForceOpen");

        public int PerkID { get { return _perkID; } }
        public bool IsMaximized { get { return _isMaximized; } }
        public RectTransform RectTransform { get { return _rectTransform; } }

        public bool Dragging { get { return _dragging; } }

        /// <summary>
        /// Wires both buttons; selecting the row and pressing equip are raised as separate events.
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
                LogError("_maximizeToggleButton not set! GameObject: {0}", name);
            }

            if (_equipButton != null)
            {
                _equipButton.PointerDown += OnEquipSelected;
            }
            else
            {
                LogError("_equipButton not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Only reports missing injections. SetPerk and LoadPerk use these services directly.
        /// </summary>
        public void Initialize()
        {
            if (_visualDataService == null)
            {
                LogError("_visualDataService is null");
            }

            if (_playerCache == null)
            {
                LogError("_playerCache is null");
            }

            if (_resourceService == null)
            {
                LogError("Resource service not injected!");
            }

            if (_gameSettings == null)
            {
                LogError("Game settings not injected!");
            }
        }

        /// <summary>
        /// Clears the card sprite and drops the injected references after unhooking the button
        /// events.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_maximizeToggleButton != null)
            {
                _maximizeToggleButton.PointerDown -= OnEntrySelected;
            }

            if (_equipButton != null)
            {
                _equipButton.PointerDown -= OnEquipSelected;
            }

            if (_cardView != null)
            {
                _cardView.ClearSprite();
            }

            _visualDataService = null;
            _playerCache = null;
            _resourceService = null;
            _gameSettings = null;
            _cardView = null;
        }

        /// <summary>
        /// _perkModel is null until LoadPerk finishes, so the weaving state is also re-applied at
        /// the end of LoadPerk from _isMaximized.
        /// </summary>
        public void SetMaximized(bool isMaximized)
        {
            _isMaximized = isMaximized;

            if (_animator != null)
            {
                _animator.SetBool(MaximizedParam, isMaximized);
                _animator.ResetTrigger(ForceOpenHash);
            }

            if (_perkModel != null)
            {
                if (_isMaximized)
                {
                    _perkModel.StartWeaving();
                }
                else
                {
                    _perkModel.StopWeaving();
                }
            }
        }

        /// <summary>
        /// Must run before any drag, Release or maximize call, since it sets the perk ID, the lock
        /// flags and the visual data those calls rely on.
        /// </summary>
        public void SetPerk(Perk perk)
        {
            _perkID = perk.ID;

            PlayerPerkData playerPerk = _playerCache.GetPlayerPerk(_perkID);

            int blueprintCollected = 0;
            int blueprintRequired = perk.BlueprintsNeeded;

            if (playerPerk != null)
            {
                blueprintCollected = playerPerk.BlueprintsCollected;
            }

            // Level-locked when the perk's LevelID is above the player's; e.g. perk level 8
            // against player level 5 gives true.
            _isLevelLocked = perk.LevelID > _playerCache.UserData.Profile.LevelID;
            // A missing player record always counts as blueprint-locked, with zero collected.
            _isBlueprintLocked = playerPerk == null ||blueprintCollected < blueprintRequired;
            _isOwned = playerPerk != null && playerPerk.IsOwned;


            _perkVisualData = _visualDataService.GetPerk(_perkID);

            if (_cardView != null)
            {
                _cardView.SetPerk(perk);
            }

            // Perk is owned or unlocked by level
            if ((_isOwned && !_isLevelLocked) || !_isBlueprintLocked)
            {
                // This branch runs when the perk is owned and not level-locked, or when enough
                // blueprints are collected whatever the level. For example, 10 of 10 blueprints
                // unlocks a level 8 perk for a level 5 player, while 3 of 10 unlocks it only if
                // owned and the player's level is at least 8.
                if (_lockedLayout != null)
                {
                    _lockedLayout.SetActive(false);
                }

                if (_unlockedLayout != null)
                {
                    _unlockedLayout.SetActive(true);
                }

                if (_name != null)
                {
                    _name.text = perk.Name;
                }
            }
            else
            {
                // perk not unlocked
                if (_unlockedLayout != null)
                {
                    _unlockedLayout.SetActive(false);
                }

                if (_lockedLayout != null)
                {
                    _lockedLayout.SetActive(true);
                }

                if (_lockedName != null)
                {
                    _lockedName.text = perk.Name;
                }

                // The level lock takes priority: with both locks set, only LevelLocked is raised
                // and the text reads e.g. "LEVEL 8 REQUIRED".
                if (_isLevelLocked)
                {
                    if (_animator != null)
                    {
                        _animator.SetBool(LevelLockedParam, true);
                    }

                    if (_lockedDetailText != null)
                    {
                        _lockedDetailText.text = string.Format(LevelRequiredText, perk.LevelID);
                    }
                }
                else if (_isBlueprintLocked)
                {
                    if (_animator != null)
                    {
                        _animator.SetBool(BlueprintLockedParam, true);
                    }

                    if (_lockedDetailText != null)
                    {
                        // E.g. 3 collected of 10 needed shows "3/10 BLUEPRINTS".
                        _lockedDetailText.text = string.Format(BlueprintsText, blueprintCollected, blueprintRequired);
                    }

                    if (_blueprintSlider != null)
                    {
                        // The float cast keeps the fraction; 3 of 10 gives 0.3 instead of the
                        // integer result 0.
                        _blueprintSlider.value = (float)blueprintCollected / blueprintRequired;
                    }
                }
            }

            // Started only after the flags are set, because LoadPerk reads them to pick the
            // prefab.
            StartCoroutine(LoadPerk());
        }

        /// <summary>
        /// Unlocked, owned or level-locked perks load the menu prefab plus the high-res material. A
        /// perk that is only blueprint-locked loads just the blueprint prefab, with no material,
        /// lock tint or material copy.
        /// </summary>
        private IEnumerator LoadPerk()
        {
            AssetBundleLoadAsyncOperation<Material> materialOperation = null;
            AssetBundleLoadAsyncOperation<GameObject> prefabOperation;

            if (!_isBlueprintLocked || _isOwned || _isLevelLocked)
            {
                prefabOperation = _resourceService.GetAsset<GameObject>(_perkVisualData.AssetBundleName, _perkVisualData.MenuPrefab);
                materialOperation = _resourceService.GetAsset<Material>(_perkVisualData.AssetBundleName, _perkVisualData.MaterialHighResIBL);
            }
            else
            {
                prefabOperation = _resourceService.GetAsset<GameObject>(_perkVisualData.AssetBundleName, _perkVisualData.BlueprintPrefab);
            }

            // Waits for the prefab first and then for the material, one after the other.
            yield return prefabOperation;

            if (materialOperation != null)
            {
                yield return materialOperation;
            }

            // Caches under the same asset names that Release later uses, chosen by the same flag
            // test.
            if (!_isBlueprintLocked || _isOwned || _isLevelLocked)
            {
                _resourceService.CacheAsset<GameObject>(_perkVisualData.MenuPrefab, prefabOperation.Asset);
                _resourceService.CacheAsset<Material>(_perkVisualData.MaterialHighResIBL, materialOperation.Asset);
            }
            else
            {
                _resourceService.CacheAsset<GameObject>(_perkVisualData.BlueprintPrefab, prefabOperation.Asset);
            }

            GameObject perkinstance = Instantiate(prefabOperation.Asset);
            _perkModel = perkinstance.GetComponent<MenuAvatarWeapon>();

            Transform modelTransform = _perkModel.Transform;
            // Passing false keeps the model's local position, rotation and scale relative to
            // _perkLocator instead of its world pose.
            modelTransform.SetParent(_perkLocator, false);

            _perkModel.Show(true);

            // Timing values from the armory settings are passed to the model's UpdateReleaseTime.
            float delayTime = _gameSettings.MenuSettings.ArmorySettings.PerkResetDelay;
            float resetDuration = _gameSettings.MenuSettings.ArmorySettings.PerkResetTime;

            _perkModel.UpdateReleaseTime(delayTime, resetDuration);

            if (materialOperation != null)
            {
                // The material is cloned so the locked tint and other material changes affect only
                // this entry's model.
                _perkMaterial = Instantiate(materialOperation.Asset);

                _perkModel.SetMaterial(_perkMaterial);

                if (_isLevelLocked)
                {
                    Color levelLockedColor = _gameSettings.MenuSettings.ArmorySettings.LevelLockedColor;
                    _perkModel.SetLockedColor(levelLockedColor);
                }
            }

            // Applies the maximized state, which may have changed while the assets were loading.
            if (_isMaximized)
            {
                _perkModel.StartWeaving();
            }
            else
            {
                _perkModel.StopWeaving();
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
        /// Unlike SetMaximized, this fires the ForceOpen trigger as well as setting the Open bool.
        /// </summary>
        public void ForceMaximized()
        {
            if (_animator != null)
            {
                _animator.SetTrigger(ForceOpenHash);
                _animator.SetBool(MaximizedParam, true);
            }

            _isMaximized = true;

            if (_perkModel != null)
            {
                _perkModel.StartWeaving();
            }
        }

        /// <summary>
        /// Must be called before any drag reaches this entry, since all three drag handlers invoke
        /// these delegates without checking them.
        /// </summary>
        public void HookScrollDrag(Action<PointerEventData> cacheOnBeginDrag, Action<PointerEventData> cacheOnDrag, Action<PointerEventData> cacheOnEndDrag)
        {
            _scrollListOnBeginDrag = cacheOnBeginDrag;
            _scrollListOnDrag = cacheOnDrag;
            _scrollListOnEndDrag = cacheOnEndDrag;
        }

        /// <summary>
        /// Skipped when SetPerk never ran. Otherwise the flag test matches LoadPerk, so the release
        /// uses the keys the assets were cached under.
        /// </summary>
        public override void Release()
        {
            base.Release();

            if (_perkVisualData != null)
            {
                if (!_isBlueprintLocked || _isOwned || _isLevelLocked)
                {
                    _resourceService.ReleaseAsset<Material>(_perkVisualData.MaterialHighResIBL, _perkMaterial);
                    _resourceService.ReleaseAsset<MenuAvatarWeapon>(_perkVisualData.MenuPrefab, _perkModel);
                }
                else
                {
                    _resourceService.ReleaseAsset<MenuAvatarWeapon>(_perkVisualData.BlueprintPrefab, _perkModel);
                }
            }
        }

        private void OnEntrySelected()
        {
            EntrySelected?.Invoke(this);
        }

        private void OnEquipSelected()
        {
            EquipSelected?.Invoke(this);
        }

        /// <summary>
        /// Only a maximized entry can start a rotation, and only for a drag close to horizontal:
        /// |dot| must exceed 0.8, within about 37 degrees. E.g. delta (3,1) gives dot 0.95 and
        /// rotates the model; delta (1,1) gives 0.71 and goes to the scroll list.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_isMaximized)
            {
                Vector2 dragDirection = eventData.delta.normalized;
                float dot = Vector2.Dot(dragDirection, Vector2.right);
                bool isHorizontalDrag = 1f - Mathf.Abs(dot) < 0.2f;

                if (isHorizontalDrag)
                {
                    _dragging = true;
                    _perkModel.BeginVisualRotation(eventData.position);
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

        /// <summary>
        /// The choice made in OnBeginDrag holds for the whole gesture through _dragging.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (_isMaximized)
            {
                if (_dragging)
                {
                    _perkModel.DragVisualRotation(eventData.position);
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

        /// <summary>
        /// The end of a drag is always forwarded to the scroll list, even after a rotation, and
        /// _dragging is cleared for the next gesture.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (_dragging)
            {
                _perkModel.EndVisalRotation();
            }
            _dragging = false;

            _scrollListOnEndDrag(eventData);
        }
    }
}
