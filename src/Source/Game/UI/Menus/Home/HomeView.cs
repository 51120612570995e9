using SBM;
using SBM.DependencyInjection;
using Source.Core.Audio;
using Source.Core.AssetBundleServices;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Home;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Home
{
    /// <summary>
    /// Handles simple user interactions with the home menu
    /// </summary>
    public sealed class HomeView : MenuView
    {
        /// <summary>
        /// This will skip playing the character takeoff/landing animations in the home avatar display
        /// </summary>
        private static bool _skipLandAnimation;

        /// <summary>
        /// Application version text
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _versionText;

        /// <summary>
        /// Valor View reference
        /// </summary>
        [SerializeField]
        private ValorView _valorView;

        /// <summary>
        /// Quits game button
        /// </summary>
        [SerializeField]
        private Button _quitGameButton;

        /// <summary>
        /// Audio Cue triggered when quit button is pressed
        /// </summary>
        [SerializeField]
        private AudioEvent _quitButtonPressed;

        /// <summary>
        /// Audio Cue triggered when character lands in the MenuAvatarView
        /// </summary>
        [SerializeField]
        private AudioEvent _characterLandingEvent;

        /// <summary>
        /// Audio Cue triggered when character takes off in the MenuAvatarView
        /// </summary>
        [SerializeField]
        private AudioEvent _characterTakeoffEvent;

        /// <summary>
        /// Player cache reference
        /// </summary>
        private IPlayerCache _playerCache;

        /// <summary>
        /// Data Service reference
        /// </summary>
        private IDataService _dataService;

        /// <summary>
        /// Visual Data Service reference
        /// </summary>
        private IVisualDataService _visualDataService;

        /// <summary>
        /// Resource service reference
        /// </summary>
        private IResourceService _resourceService;

        /// <summary>
        /// The third-person view of the player's avatar
        /// </summary>
        private MenuAvatarView _menuPawnView;

        /// <summary>
        /// Reference to disable weapon routine
        /// </summary>
        private SBMCoroutine _resetCoroutine;

        /// <summary>
        /// Used to generate a random loadout from players loadouts
        /// </summary>
        private System.Random _random;

        /// <summary>
        /// Reference to the current avatar visual data
        /// </summary>
        private AvatarVisualData _avatarVisualData;

        /// <summary>
        /// Reference to load avatar coroutine
        /// </summary>
        private SBMCoroutine _loadAvatarRoutine;

        /// <summary>
        /// Temporary variable used to cache out wait instructions since it is used frequently
        /// </summary>
        private WaitForSeconds _waitDuration;

        /// <summary>
        /// Reference to this teams message box backing
        /// </summary>
        [Inject]
        public IMessageBox MessageBox { get; set; }

        /// <summary>
        /// Player cache
        /// </summary>
        [Inject]
        public IPlayerCache Player
        {
            // Write-only for injection; the rest of the view reads the backing field directly.
            set { _playerCache = value; }
        }

        /// <summary>
        /// Game DataService
        /// </summary>
        [Inject]
        public IDataService DataService
        {
            set { _dataService = value; }
        }

        /// <summary>
        /// Reference to the visual data service
        /// </summary>
        [Inject]
        public IVisualDataService VisualDataService
        {
            set { _visualDataService = value; }
        }

        /// <summary>
        /// Reference to the games Resource Service
        /// </summary>
        [Inject]
        public IResourceService ResourceService
        {
            set { _resourceService = value; }
        }

        /// <summary>
        /// Reference to the games audio service for audio output control
        /// </summary>
        [Inject]
        private IAudioService AudioService { get; set; }

        /// <summary>
        /// Scene loader reference
        /// </summary>
        [Inject]
        private ISceneLoader SceneLoader { get; set; }

        /// <summary>
        /// Pointer identifier
        /// </summary>
        private int _pointerId = -1;

        /// <summary>
        /// Called on awake. Setting up values.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // One Random per view, reused by every avatar load to pick a loadout.
            _random = new System.Random();
        }

        /// <summary>
        /// Bind the behavior of this view
        /// </summary>
        public override void Initialize()
        {
            // The version text and quit listener are set before base initialization. OnDestroy
            // removes the same listener.
            _versionText.text = Application.version;
            _quitGameButton.onClick.AddListener(OnQuitGameButton);

            base.Initialize();
        }

        /// <summary>
        /// Clean up
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _quitGameButton.onClick.RemoveListener(OnQuitGameButton);


            // Stop any pending load first, so it cannot instantiate an avatar after cleanup has
            // released it.
            if (_loadAvatarRoutine != null &&
                _loadAvatarRoutine.IsRunning)
            {
                _loadAvatarRoutine.Stop();
            }

            // clean up
            if (_menuPawnView != null)
            {
                // _avatarVisualData is always assigned before _menuPawnView in LoadMenuAvatar, so
                // it is set whenever the view exists.
                _resourceService.ReleaseAsset(_avatarVisualData.MenuPrefab, _menuPawnView);
            }

            // SceneLoader is injected and may be null if injection never ran. The handler is only
            // subscribed once a load starts.
            if (SceneLoader != null)
            {
                SceneLoader.SceneLoaded -= OnSceneLoaded;
            }

            // dispose
            _playerCache = null;
            _dataService = null;
            _visualDataService = null;
            _resourceService = null;
            _loadAvatarRoutine = null;
        }

        /// <summary>
        /// Generates a menu avatar
        /// </summary>
        public void GenerateAvatar()
        {
            // Stop the previous load, so that repeated calls never leave two routines each
            // instantiating an avatar.
            if (_loadAvatarRoutine != null &&
                _loadAvatarRoutine.IsRunning)
            {
                _loadAvatarRoutine.Stop();
            }

            _loadAvatarRoutine = SBMStartCoroutine(LoadMenuAvatar());
        }

        /// <summary>
        /// Loads the menu avatar from the player's current avatar id
        /// </summary>
        private System.Collections.IEnumerator LoadMenuAvatar()
        {
            // Removing before adding keeps exactly one OnSceneLoaded subscription, however many
            // times the avatar is regenerated.
            SceneLoader.SceneLoaded -= OnSceneLoaded;
            SceneLoader.SceneLoaded += OnSceneLoaded;

            // wait one frame to ensure the owning menu has registered its 3d roots
            yield return null;

            // get the avatar visual data
            int avatarId = _playerCache.UserData.Profile.AvatarID;
            _avatarVisualData = _visualDataService.GetAvatar(avatarId);

            // start loading the menu prefab
            var menuPrefabOperation = _resourceService.GetAsset<GameObject>(_avatarVisualData.AssetBundleName, _avatarVisualData.MenuPrefab);

            // wait for the prefab
            yield return menuPrefabOperation;

            // get it out and cache
            var menuPrefab = menuPrefabOperation.Asset as GameObject;
            // Cached under the MenuPrefab key, the same key later passed to ReleaseAsset with the
            // view.
            _resourceService.CacheAsset(_avatarVisualData.MenuPrefab, menuPrefab);

            // instantiate and configure
            var avatarInstance = Instantiate(menuPrefab, _roots.Root3d);
            _menuPawnView = avatarInstance.GetComponent<MenuAvatarView>();

            // _skipLandAnimation is static, so it is shared by all HomeView instances and outlives
            // a destroyed view.
            if (_skipLandAnimation)
            {
                // hide view while weapon is being loaded
                _menuPawnView.ShowAsLoading();
            }
            else
            {
                // Without the skip, the avatar starts at zero scale while its weapon loads, and
                // Land below plays the entrance.
                _menuPawnView.Transform.localScale = Vector3.zero;
            }

            Register3DElement(avatarInstance);

            // With null or empty loadouts, no weapon is attached and the avatar goes straight to
            // Land or WarpIn.
            if (_playerCache.UserData.Loadouts != null &&
                _playerCache.UserData.Loadouts.Length > 0)
            {
                // Generate and attach random weapon
                var randomLoadout = _random.Next(0, _playerCache.UserData.Loadouts.Length);
                var weaponId = _playerCache.UserData.Loadouts[randomLoadout].PrimaryID;
                // Yielding here means Land or WarpIn only runs after the weapon has loaded.
                yield return _menuPawnView.LoadWeapon (_dataService.GetWeapon(weaponId), _visualDataService.GetWeapon(weaponId));
            }


            if (!_skipLandAnimation)
            {
                _menuPawnView.Land();
                AudioService.Play(_characterLandingEvent);
            }
            else
            {
                _menuPawnView.WarpIn();
            }

            // Later loads warp in instead of landing, until a Menus-to-Gameplay transition resets
            // this flag in OnSceneLoaded.
            _skipLandAnimation = true;
        }

        /// <summary>
        /// Callback for when scene is loaded
        /// </summary>
        /// <param name="oldScene">Scene that was unloaded</param>
        /// <param name="newScene">Scene that was loaded</param>
        private void OnSceneLoaded(string oldScene, string newScene)
        {
            // Only leaving Menus for Gameplay plays takeoff. It also re-arms the landing animation
            // for the next time the avatar is shown.
            if (_menuPawnView != null &&
                oldScene == SceneNames.Menus &&
                newScene == SceneNames.Gameplay)
            {
                _menuPawnView.Takeoff();
                AudioService.Play(_characterTakeoffEvent);

                _skipLandAnimation = false;
            }
        }

        /// <summary>
        /// Begin rotation operation
        /// </summary>
        /// <param name="eventData">Incoming event data</param>
        public void OnBeginDrag(PointerEventData eventData)
        {
            // -1 means no pointer owns the rotation. The first dragging pointer claims it, and
            // other pointers are ignored until it ends.
            if (_pointerId == -1)
            {
                // assume first
                _pointerId = eventData.pointerId;
            }
            else
            {
                return;
            }

            _menuPawnView.BeginVisualRotation(eventData.position);
        }

        /// <summary>
        /// Invoked when a valid pointer has dragged on screen
        /// </summary>
        /// <param name="eventData">data for the incoming event</param>
        public void OnDrag(PointerEventData eventData)
        {
            // Drag events from pointers other than the owner are ignored.
            if (eventData.pointerId == _pointerId)
            {
                _menuPawnView.DragVisualRotation(eventData.position);
            }
        }

        /// <summary>
        /// End rotoation operation
        /// </summary>
        /// <param name="eventData">Incoming event data</param>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.pointerId == _pointerId)
            {
                // Releasing ownership lets the next drag, from any pointer, start a rotation.
                _pointerId = -1;
                _menuPawnView.EndVisalRotation();
            }
        }

        /// <summary>
        /// Called when the menu becomes active.
        /// </summary>
        protected override void OnMenuActive()
        {
            // The avatar is reloaded on every activation, since deactivation releases it.
            GenerateAvatar();

            if (_valorView != null)
            {
                _valorView.Refresh();
            }
        }

        /// <summary>
        /// Called when the menu is deactivated.
        /// </summary>
        protected override void OnMenuDeactivated()
        {
            // Stop the load first, so no avatar is instantiated after the release below.
            if (_loadAvatarRoutine != null &&
                _loadAvatarRoutine.IsRunning)
            {
                _loadAvatarRoutine.Stop();
            }

            if (_menuPawnView != null)
            {
                _resourceService.ReleaseAsset(_avatarVisualData.MenuPrefab, _menuPawnView);
            }

            // Unregisters the 3D elements that LoadMenuAvatar registered through
            // Register3DElement.
            UnregisterAll3dElements();
        }

        /// <summary>
        /// Callback for when the quit game button is selected.
        /// </summary>
        private void OnQuitGameButton()
        {
            AudioService.Play(_quitButtonPressed);

            // Application.Quit runs only from the callback given to the message box, not directly
            // on button press.
            MessageBox.Show ("QUIT GAME", "Are you sure you want to quit the game?",
                MessageBoxType.ConfirmCancelX,
                "CONFIRM", "CANCEL",
                delegate {
                    // quit application
                    Application.Quit();
                });
        }
    }
}
