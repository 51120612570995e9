/*
 * Shows one flight suit in the armory list. It switches between a locked and an unlocked layout by
 * ownership, fills that layout's detail text and card, and loads a 3D menu avatar under a locator
 * through the resource service. Services arrive by injection, and Initialize only logs the missing
 * ones, so SetAvatar must run after injection: it reads visual data at once and starts the load
 * coroutine. Buy and equip button presses are re-raised as BuySelected and EquipSelected, passing
 * the entry itself. A mostly horizontal drag spins the avatar, and any other drag goes to the
 * scroll list callbacks supplied by HookScrollDrag.
 */
using Source.Core.AssetBundleServices;
using Source.Core.Caches;
using Source.Core.ResourceServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Settings;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using TMPro;
using Avatar = Source.Core.WebServices.Data.Avatar;


namespace Source.Game.UI.Menus.Armory
{
    /// <summary>
    /// Being pooled, one instance can show different suits over time: SetAvatar overwrites the suit
    /// ID and visual data, and Release hands the avatar model back to the resource service.
    /// </summary>
    public sealed class FlightSuitEntry : MonoPoolable, ISelectionEntry, IInitialize, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        #region Inspector

        [SerializeField]
        private RectTransform _rectTransform;

        [SerializeField]
        private Transform _avatarLocator;

        [Header("Locked Layout")]
        [SerializeField]
        private GameObject _lockedLayout;

        [SerializeField]
        private TMP_Text _lockedDetailText;

        [SerializeField]
        private CardView _lockedCardView;

        [SerializeField]
        private PressedButton _buyButton;

        [Header("Unlocked Layout")]
        [SerializeField]
        private GameObject _unlockedLayout;
        [SerializeField]
        private TMP_Text _unlockedDetailText;
        [SerializeField]
        private CardView _unlockedCardView;


        [SerializeField]
        private EquipButton _equipButton;

        #endregion Inspector

        #region Data

        private IVisualDataService _visualDataService;
        private IPlayerCache _playerCache;

        /// <summary>
        /// Set by SetAvatar and exposed as SuitID, which the selection menu sends to the server
        /// when this suit is equipped.
        /// </summary>
        private int _avatarID;
        private IResourceService _resourceService;
        private AvatarVisualData _avatarVisualData;
        /// <summary>
        /// Null until LoadAvatar finishes; the drag handlers and Release act on it.
        /// </summary>
        private MenuAvatarView _menuAvatar;

        /// <summary>
        /// True only between a begin drag judged horizontal and the next end drag, and routes
        /// OnDrag to the avatar instead of the scroll list.
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Scroll list callbacks from HookScrollDrag; the drag handlers invoke them without null
        /// checks, so they must be hooked before the first drag reaches this entry.
        /// </summary>
        private Action<PointerEventData> _scrollListOnBeginDrag;
        private Action<PointerEventData> _scrollListOnDrag;
        private Action<PointerEventData> _scrollListOnEndDrag;
        
        private GameSettings _gameSettings;

        #endregion Data

        #region Signals

        public delegate void FlightSuitSelectionHandler(FlightSuitEntry entry);

        public event FlightSuitSelectionHandler BuySelected;
        public event FlightSuitSelectionHandler EquipSelected;

        #endregion Signals

        #region Injections

        [Inject]
        public IVisualDataService VisualDataService { set { _visualDataService = value; } }

        [Inject]
        private IPlayerCache PlayerCache { set { _playerCache = value; } }


        [Inject]
        public IResourceService ResourceService { set { _resourceService = value; } }

        [Inject]
        public GameSettings GameSettings { set { _gameSettings = value; } }
        #endregion

        #region Properties

        public int SuitID { get { return _avatarID; } }
        /// <summary>
        /// This element will always be maximized
        /// </summary>
        public bool IsMaximized { get { return true; } }

        public RectTransform RectTransform { get { return _rectTransform; } }
        public bool Dragging { get { return _dragging; } }

        #endregion Properties

        #region Initialization

        /// <summary>
        /// Button presses are wired once here rather than in SetAvatar, so a pooled entry keeps
        /// exactly one subscription per button across reuse; a missing button is only logged.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_equipButton != null)
            {
                _equipButton.PointerDown += OnEquipSelected;
            }
            else
            {
                LogError("_equipButton not set! GameObject: {0}", name);
            }

            if (_buyButton != null)
            {
                _buyButton.PointerDown += OnBuySelected;
            }
            else
            {
                LogError("_buyButton not set! GameObject: {0}", name);
            }			
        }

        /// <summary>
        /// Only reports missing injections and assigns nothing, so the later calls that use these
        /// services still need them set.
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
        /// Clears the sprites on both cards and drops the service references when the object is
        /// destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_equipButton != null)
            {
                _equipButton.PointerDown -= OnEquipSelected;
            }

            if (_lockedCardView != null)
            {
                _lockedCardView.ClearSprite();
            }

            if (_unlockedCardView != null)
            {
                _unlockedCardView.ClearSprite();
            }

            _visualDataService = null;
            _playerCache = null;
            _resourceService = null;
            _gameSettings = null;
        }

        /// <summary>
        /// Only the layout matching ownership is shown, and only that layout's text and card get
        /// the suit. For example, isOwned false hides the unlocked layout, shows the locked one and
        /// fills _lockedDetailText and _lockedCardView. Each field is null-checked, so a prefab
        /// lacking one layout still works.
        /// </summary>
        public void SetAvatar(Avatar avatar, bool isOwned)
        {
            _avatarID = avatar.ID;
            // Looked up before the coroutine starts because LoadAvatar reads the asset bundle name
            // and menu prefab from it.
            _avatarVisualData = _visualDataService.GetAvatar(_avatarID);

            if (isOwned)
            {
                if (_lockedLayout != null)
                {
                    _lockedLayout.SetActive(false);
                }

                if (_unlockedLayout != null)
                {
                    _unlockedLayout.SetActive(true);
                }

                if (_unlockedDetailText != null)
                {
                    _unlockedDetailText.text = avatar.Description;
                }

                if (_unlockedCardView != null)
                {
                    _unlockedCardView.SetAvatar(avatar);
                }
            }
            else
            {
                if (_unlockedLayout != null)
                {
                    _unlockedLayout.SetActive(false);
                }

                if (_lockedLayout != null)
                {
                    _lockedLayout.SetActive(true);
                }

                if (_lockedDetailText != null)
                {
                    _lockedDetailText.text = avatar.Description;
                }

                if (_lockedCardView != null)
                {
                    _lockedCardView.SetAvatar(avatar);
                }
            }

            // The model loads asynchronously, so the entry is visible before its avatar exists.
            StartCoroutine(LoadAvatar());
        }

        private IEnumerator LoadAvatar()
        {
            AssetBundleLoadAsyncOperation<GameObject> prefabOperation = _resourceService.GetAsset<GameObject>(_avatarVisualData.AssetBundleName, _avatarVisualData.MenuPrefab);
            // Yielding the operation suspends the coroutine until the asset bundle load completes.
            yield return prefabOperation;

            // Caches the prefab under its menu prefab name; Release returns the instance under the
            // same name.
            _resourceService.CacheAsset(_avatarVisualData.MenuPrefab, prefabOperation.Asset);

            GameObject menuAvatarInstance = Instantiate(prefabOperation.Asset);
            Transform modelTransform = menuAvatarInstance.transform;
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // locator instead of preserving its world pose.
            modelTransform.SetParent(_avatarLocator, false);
            _menuAvatar = menuAvatarInstance.GetComponent<MenuAvatarView>();

            _menuAvatar.DisplayInAmory();

            float delayTime = _gameSettings.MenuSettings.ArmorySettings.AvatarResetDelay;
            float resetDuration = _gameSettings.MenuSettings.ArmorySettings.AvatarResetTime;

            _menuAvatar.UpdateReleaseTime(delayTime, resetDuration);
        }

        #endregion Initialization

        #region ISelectionEntry

        /// <summary>
        /// Both are no-ops because IsMaximized is always true; they only satisfy the
        /// ISelectionEntry interface.
        /// </summary>
        public void SetMaximized(bool maximized)
        {
            // Always maximized
            return;
        }
        public void ForceMaximized()
        {
            return;
        }

        public void SetEquipped(bool equipped)
        {
            if (_equipButton != null)
            {
                _equipButton.SetEquipped(equipped);
            }
        }

        public void ToggleEquipButton(bool enable)
        {
            if (_equipButton != null)
            {
                _equipButton.ToggleEquipButtonState(enable);
            }
        }

        public void SetEquipButtonText(EquipButtonTextState state)
        {
            _equipButton.SetEquipButtonText(state);
        }

        public void HookScrollDrag(Action<PointerEventData> cacheOnBeginDrag, Action<PointerEventData> cacheOnDrag, Action<PointerEventData> cacheOnEndDrag)
        {
            _scrollListOnBeginDrag = cacheOnBeginDrag;
            _scrollListOnDrag = cacheOnDrag;
            _scrollListOnEndDrag = cacheOnEndDrag;
        }

        /// <summary>
        /// Returns the avatar instance to the resource service under the prefab name it was cached
        /// with, and is skipped when no suit was ever set.
        /// </summary>
        public override void Release()
        {
            base.Release();

            if (_avatarVisualData != null)
            {
                _resourceService.ReleaseAsset<MenuAvatarView>(_avatarVisualData.MenuPrefab, _menuAvatar);
            }
        }

        #endregion ISelectionEntry

        #region Event Handlers

        private void OnBuySelected()
        {
            if (BuySelected == null)
            {
                return;
            }

            BuySelected(this);
        }

        private void OnEquipSelected()
        {
            if (EquipSelected == null)
            {
                return;
            }

            EquipSelected(this);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            Vector2 normalized = eventData.delta.normalized;
            // The dot product with the right vector is the cosine of the angle between the drag
            // and horizontal, from -1 to 1.
            float horizontalMagnitude = Vector2.Dot(normalized, Vector2.right);

            // The test 1 - |cos| < 0.2 holds when the drag is within about 37 degrees of
            // horizontal, either way. Delta (3, 1) normalizes to (0.949, 0.316), giving 1 - 0.949
            // = 0.051, so the avatar rotates. Delta (1, 1) gives 0.707 and 0.293, so the scroll
            // list takes the drag. A zero delta normalizes to zero and also goes to the list.
            bool more90Percent = (1.0f - Mathf.Abs(horizontalMagnitude)) < 0.2f;
            if (more90Percent)
            {
                _dragging = true;
                _menuAvatar.BeginVisualRotation(eventData.position);
            }
            else
            {
                _scrollListOnBeginDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_dragging)
            {
                _menuAvatar.DragVisualRotation(eventData.position);
            }
            else
            {
                _scrollListOnDrag(eventData);
            }
        }

        /// <summary>
        /// The end event reaches the scroll list even after an avatar rotation. The flag is reset
        /// so the next drag is judged afresh.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (_dragging)
            {
                _menuAvatar.EndVisalRotation();
            }

            _dragging = false;
            _scrollListOnEndDrag(eventData);
        }
        #endregion Event Handlers
    }
}
