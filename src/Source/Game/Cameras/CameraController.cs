/*
 * Runs the 2D camera through a small state machine (None, Spectate, SpawnCinematic, FollowPlayer,
 * FollowKiller, LastPlayerPosition) whose transitions are driven by injected signals: local pawn
 * creation and spawning, kills, game-state changes, arena loading, spectate grants and
 * disconnects. Initialize checks references, registers those handlers, creates helper transforms
 * and camera influence components from GameSettings, and then enters Spectate; DelayedInitialize
 * applies the arena's parallax layers and background colour. While following the local player,
 * each LateTick feeds aim, recoil, movement and nearby-enemy offsets into the influence
 * components; it also fades the audio listener mirror and moves the parallax layers. In Spectate,
 * touch handlers let the user tap a living pawn to follow it and drag to release it. Each
 * transition through ChangeState runs ExitState on the old state before EnterState on the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorviRio.Core;
using Com.LuisPedroFonseca.ProCamera2D;
using Component = UnityEngine.Component;
using GameState = NorviRio.Core.GameState;
using MathUtility = Source.Core.Util.MathUtility;
using Neon.Core.Client;
using Neon.Core.Entities;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Arenas;
using Source.Game.Data;
using Source.Game.Gameplay;
using Source.Game.InputDevices;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Players.Client;
using Source.Game.Objects.Projectiles;
using Source.Game.Settings;
using Source.Game.Signals;
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using UnityEngine;

namespace Source.Game.Cameras
{
    /// <summary>
    /// Unity adds the three listed ProCamera2D components when this behaviour is attached, but the
    /// serialized fields below must still be wired in the inspector; Initialize logs an error when
    /// the camera, ProCamera2D or boundaries reference is empty.
    /// </summary>
    [RequireComponent(typeof(ProCamera2D), typeof(ProCamera2DNumericBoundaries), typeof(ProCamera2DShake))]
    public sealed class CameraController : SBMBehaviour, ICameraController, IInitialize, IDelayedInitialize, ILateTickable
    {
        #region Consts
        /// <summary>
        /// Doubles a zoom level to get the full screen height that the zoom influences expect,
        /// because a level here is half the visible height; a level of 5 gives a height of 10. It
        /// is also passed as the second UpdateScreenSize argument and scales the parallax layers.
        /// </summary>
        private const float ZoomScale = 2.0f;

        //the cooldown between enabling camera influences after spawn / respawn.
        private const float SpawnCooldownDuration = 0.5f;
        
        /// <summary>
        /// Compared against the squared drag distance in screen units, so 2000 means a drag of
        /// about 44.7 units from the touch start before the spectated pawn is released.
        /// </summary>
        private const float MaxDistanceForFocus = 2000.0f;
        /// <summary>
        /// Seconds after a pinch ends before _zoomStarted clears in LateTick, so the fingers
        /// lifting off do not count as a drag that releases the followed pawn.
        /// </summary>
        private const float AllowDragAfterZoomTimer = 0.1f;
        #endregion

        #region Variables
        /// <summary>
        /// Initialize falls back to this object's transform when this is empty, and
        /// UpdateBackground reads its position to move the parallax layers.
        /// </summary>
        [Tooltip("If no transform is provided, this will default to the transform of this gameObject!")]
        [SerializeField] private Transform _cameraTransform = null;

        /// <summary>
        /// Used for the background colour, the aspect-ratio zoom correction, the screen-size
        /// measurements in UpdateArenaBounds and the orthographic size read for parallax scaling.
        /// </summary>
        [SerializeField] private UnityEngine.Camera _camera = null;
        public UnityEngine.Camera Camera => _camera;
        /// <summary>
        /// Every camera move here goes through this component: adding and removing targets,
        /// screen-size changes, instant moves and resets.
        /// </summary>
        [SerializeField] private ProCamera2D _proCamera = null;
        /// <summary>
        /// Receives the map edges, inset by the screen margin, each time UpdateArenaBounds runs.
        /// </summary>
        [SerializeField] private ProCamera2DNumericBoundaries _boundaries = null;
        /// <summary>
        /// PerformShake reads only the first preset of this component, because OnProjectileExploded
        /// passes index 0.
        /// </summary>
        [SerializeField] private ProCamera2DShake _shake = null;
        /// <summary>
        /// Touch pan and zoom. It is enabled only while the spectate touch controls are active, and
        /// its pan is switched off while a pawn is followed.
        /// </summary>
        [SerializeField] private ProCamera2DPanAndZoom _touchPanAndZoom = null;
        /// <summary>
        /// Plays the single-target move to the spawn point in the SpawnCinematic state;
        /// OnProjectileExploded checks it so no shake happens while that move is playing.
        /// </summary>
        [SerializeField] private ProCamera2DCinematics _cinematic = null;

        /// <summary>
        /// Filled by the injected setters in the Dependency Injection region, and most are set back
        /// to null at the end of OnDestroy.
        /// </summary>
        private GameSettings _gameSettings = null;
        private LocalPawnCreatedSignal _localPlayerCreatedSignal = null;
        private LocalPawnDestroyedSignal _localPlayerDestroyedSignal = null;
        private PlayerShotFiredSignal _playerShotFiredSignal = null;
        private ProjectileDestroyedSignal _projectileExplodedSignal = null;
        private PawnKilledSignal _pawnKilledSignal = null;
        private GameStateChangedSignal _gameStateChangedSignal = null;
        private ArenaLoadedSignal _arenaLoadedSignal = null;
        private SpectateRequestGrantedSignal _spectateRequestGrantedSignal = null;
        private EntityFacadeRemovedSignal _entityFacadeRemovedSignal = null;
        private PlayerCreatedSignal _playerCreatedSignal = null;
        private IInputService _inputService = null;
        private INeonService _neonService = null;

        /// <summary>
        /// Set nowhere in the code shown.
        /// </summary>
        private Vector3 _cachedCenterMapPosition;
        /// <summary>
        /// World-space rectangle of the map, built from the client service's MapBounds. Spectate
        /// and the Idle/Starting zoom-out size the camera to its height.
        /// </summary>
        private Rect _mapSize;
        /// <summary>
        /// Map centre in world space. Spectate and None centre the camera on it, and parallax
        /// offsets are measured from it.
        /// </summary>
        private Vector2 _mapCenter;

        /// <summary>
        /// Set to None in Initialize and afterwards changed only by ChangeState, after EnterState
        /// has run; while EnterState runs it still holds the old state.
        /// </summary>
        private CameraState _currentState;

        /// <summary>
        /// Helper transform used as a fixed camera target: the map centre, the local pawn's last
        /// position, or where a spectated pawn died.
        /// </summary>
        private Transform _cameraPositionCache;
        /// <summary>
        /// Moved to the local pawn's server position before the spawn cinematic targets it.
        /// </summary>
        private Transform _spawnPositionCache;
        /// <summary>
        /// Handle returned by AddCameraTarget for the local pawn, or for the position cache in
        /// DoFollowKiller. UnfollowAllTargets sets it to null.
        /// </summary>
        private CameraTarget _playerTarget;
        /// <summary>
        /// Set by OnLocalPlayerCreated and cleared by OnLocalPlayerDestroyed. Most following, shake
        /// and influence logic does nothing while it is null.
        /// </summary>
        private PawnFacade _localPlayer;

        /// <summary>
        /// The running DoFollowKiller coroutine, tracked so a new FollowKiller entry or an exit can
        /// stop it; the coroutine clears this field itself when it finishes.
        /// </summary>
        private Coroutine _followKillerCoroutine;
        /// <summary>
        /// Facade of whoever killed the local pawn, chosen in OnPlayerKilled; its PawnDespawned
        /// event is subscribed while it is held.
        /// </summary>
        private PawnFacade _killer;
        /// <summary>
        /// Camera size used while following the local pawn, equal to PlayerZoomCameraSize times the
        /// aspect-ratio modifier worked out in Initialize.
        /// </summary>
        private float _playerZoomLevel;
        /// <summary>
        /// Upper zoom bound for the zoom influences; it also divides the enemy scan offset.
        /// </summary>
        private float _playerMaxZoomLevel;
        /// <summary>
        /// Created once in Initialize and reused for every DoFollowKiller, so no new wait object is
        /// allocated per death.
        /// </summary>
        private WaitForSeconds _killerFollowDelay;

        //input
        private bool _hasShotImpulse;
        private float _firingLastHeld;
        private Vector2 _offsetTarget;

        //arena info
        private IArena _arena;
        /// <summary>
        /// Holds the arena's own list by reference; it stays null when the arena has no layers, and
        /// UpdateBackground then does nothing.
        /// </summary>
        private List<ArenaParallaxObject> _parallaxObjects;
        /// <summary>
        /// Reused each frame so the parallax loop allocates nothing. Only x and y are ever written.
        /// </summary>
        private Vector3 _lastUsedParallaxPosition;
        private Vector3 _lastUsedParallaxScale;

        /// <summary>
        /// Parallel lists: index i in both refers to the same enemy, as an offset from the local
        /// pawn and as a squared distance. They are cleared and rebuilt on each scan.
        /// </summary>
        private List<Vector3> _enemyPositions;
        private List<float> _enemyDistances;

        /// <summary>
        /// Used with the arena loader's last map ID to look up the map whose asset selects the
        /// spectate audio setting.
        /// </summary>
        private IDataService _dataService;

        /// <summary>
        /// These influence components are added in Initialize only when the camera, ProCamera2D and
        /// GameSettings exist, so every use checks them for null.
        /// </summary>
        private CameraPositionInfluence _aimRotationInfluence;
        private CameraPositionInfluence _characterVelocityInfluence;
        private CameraPositionInfluence _gunfireInfluence;
        private CameraPositionInfluence _enemyScanInfluence;
        private CameraZoomInfluence _enemyZoomInfluence;
        private CameraZoomInfluence _characterVelocityZoomInfluence;

        private Vector2 _previousPosition;

        private GameObject _audioListener;
        /// <summary>
        /// Added onto the audio listener's object in Initialize so the listener follows this
        /// transform. Its RatioZ is set when spectating and eased back toward 1 afterwards.
        /// </summary>
        private MirrorPosition _audioMirror;
        /// <summary>
        /// Its LastLoadedMapID picks the map in InitSpectateModeZoomSetting.
        /// </summary>
        private ArenaLoader _arenaLoader;
        /// <summary>
        /// Time since the spawn cinematic began, used as the progress of the audio RatioZ fade in
        /// LateTick. Entering SpawnCinematic resets it to zero.
        /// </summary>
        private float _cinematicDuration;
        private IVisualDataService _visualDataService;
        private IZalbenexClientService _zalbenexClientService;
        private IAudioService _audio;

        /// <summary>
        /// Time since the last local spawn. Input influences stay frozen until it reaches
        /// SpawnCooldownDuration.
        /// </summary>
        private float _spawnCooldown;

        private DisconnectedSignal _disconnectSignal = null;

        /// <summary>
        /// Per-arena RatioZ applied to the audio mirror on entering Spectate. It is 0 until
        /// InitSpectateModeZoomSetting runs.
        /// </summary>
        private float _currentZoomSetting = 0f;

        /// <summary>
        /// Renderer transform of the pawn followed in spectate. When it is non-null, LateTick
        /// handles the delayed re-follow after a respawn and the touch zoom.
        /// </summary>
        private Transform _currentSpectatorFollowTarget;
        /// <summary>
        /// Facade owning that renderer. Its FacadeDied or FacadeSpawned handler is subscribed while
        /// it is followed.
        /// </summary>
        private PawnFacade _currentSpectatorFollowFacade;
        /// <summary>
        /// Set when a drag releases the followed pawn, so the touch-up that ends that drag does not
        /// pick a new one; OnTouchUp clears it.
        /// </summary>
        private bool _invalidateCurrentFollowTarget;
        /// <summary>
        /// Time.time at which a respawned spectated pawn becomes a camera target again; 0 means no
        /// re-follow is pending.
        /// </summary>
        private float _spawnTime;
        /// <summary>
        /// True while a two-finger gesture is treated as a pinch zoom; it blocks drag-to-release.
        /// </summary>
        private bool _zoomStarted;
        /// <summary>
        /// Time.time at which _zoomStarted is cleared, or 0 when no clear is pending.
        /// </summary>
        private float _zoomEndTimer;
        /// <summary>
        /// Its InMenus value decides whether the spectate touch controls are attached, both on
        /// entering Spectate and when menus change.
        /// </summary>
        private InGameMenusSignal _inGameMenuSignal;
        #endregion

        #region Dependency Injection
        /// <summary>
        /// The injector writes each dependency through these write-only setters; the backing fields
        /// are read afterwards.
        /// </summary>
        [Inject]
        private LocalPawnCreatedSignal PlayerCreatedSignal { set => _localPlayerCreatedSignal = value; }

        [Inject]
        private LocalPawnDestroyedSignal PlayerDestroyedSignal { set => _localPlayerDestroyedSignal = value; }

        [Inject]
        private PlayerShotFiredSignal WeaponFiredSignal { set => _playerShotFiredSignal = value; }

        [Inject]
        private ProjectileDestroyedSignal ProjectileExplodedSignal { set => _projectileExplodedSignal = value; }

        [Inject]
        private PawnKilledSignal PlayerKilled { set => _pawnKilledSignal = value; }

        [Inject]
        private GameSettings GameSettings { set => _gameSettings = value; }
        
        [Inject]
        private IDataService DataService { set => _dataService = value; }

        [Inject]
        private IVisualDataService VisualDataService { set => _visualDataService = value; }

        [Inject]
        private IZalbenexClientService ZalbenexClientService { set => _zalbenexClientService = value; }

        [Inject]
        private IAudioService Audio { set => _audio = value; }

        /// <summary>
        /// Delivered later than the other dependencies, which is why the arena is read in
        /// DelayedInitialize and not in Initialize.
        /// </summary>
        [DelayInject]
        private IArena Arena { set => _arena = value; }

        [Inject]
        private GameStateChangedSignal GameStateChangedSignal { set => _gameStateChangedSignal = value; }
        
        [Inject]
        private ArenaLoadedSignal ArenaLoadedSignal { set => _arenaLoadedSignal = value; }

        [Inject]
        private DisconnectedSignal DisconnectedSignal { set => _disconnectSignal = value; }

        [Inject]
        private SpectateRequestGrantedSignal SpectateRequestGrantedSignal { set => _spectateRequestGrantedSignal = value; }

        [Inject]
        private ArenaLoader ArenaLoader { set => _arenaLoader = value; }

        [Inject]
        private IInputService InputService { set => _inputService = value; }

        [Inject]
        private EntityFacadeRemovedSignal EntityFacadeRemovedSignal { set => _entityFacadeRemovedSignal = value; }

        [Inject]
        private INeonService NeonService { set => _neonService = value; }

        [Inject]
        private PlayerCreatedSignal PlayerCreatedSignalInjector { set => _playerCreatedSignal = value; }

        [Inject]
        private InGameMenusSignal InGameMenusSignal { set => _inGameMenuSignal = value; }
        #endregion

        #region Unity Callbacks

        /// <summary>
        /// Checks injected and inspector references and logs errors instead of throwing, so the
        /// remaining steps still run with whatever exists. It then registers handlers, builds the
        /// influences and enters Spectate.
        /// </summary>
        public void Initialize()
        {
            if (_audio == null)
            {
                LogError("_audio isn't valid!");
            }

            if (_audio != null && _audio.AudioListener != null)
            {
                // The mirror copies this camera's position on all three axes, so sound is heard
                // from the camera's position; RatioZ later changes the depth it copies.
                _audioMirror = _audio.AudioListener.gameObject.AddComponent<MirrorPosition>();
                _audioMirror.SetMirrorTarget(_transform);
                _audioMirror.MirrorX = true;
                _audioMirror.MirrorY = true;
                _audioMirror.MirrorZ = true;
            }

            // Both helper objects are created at the scene root and destroyed in OnDestroy.
            _cameraPositionCache = new GameObject("[Camera Move Position Cache]").transform;
            _spawnPositionCache = new GameObject("[Spawn Cache]").transform;

            _currentState = CameraState.None;

            _enemyPositions = new List<Vector3>();
            _enemyDistances = new List<float>();

            // Parallax offsets are computed from this transform, so it falls back to this object
            // instead of staying null.
            if (_cameraTransform == null)
            {
                LogWarning("Camera Transform not provided in the inspector! Using the current gameObject's transform instead!");
                _cameraTransform = _transform;
            }

            if (_gameSettings == null)
            {
                LogError("GameSettings failed to inject into CameraController!");
            }

            if (_camera == null)
            {
                LogError("CameraController not hooked up completely! Camera has not been hooked up in inspector!");
            }

            if (_proCamera == null)
            {
                LogError("CameraController not hooked up completely! ProCamera2D has not been hooked up in inspector!");
            }

            if (_localPlayerCreatedSignal != null)
            {
                _localPlayerCreatedSignal.Register(OnLocalPlayerCreated);
            }
            else
            {
                LogError("PlayerCreatedSignal failed to inject into CameraController!");
            }

            if (_localPlayerDestroyedSignal != null)
            {
                _localPlayerDestroyedSignal.Register(OnLocalPlayerDestroyed);
            }
            else
            {
                LogError("PlayerCreatedSignal failed to inject into CameraController!");
            }
            
            // The inset edges written by UpdateArenaBounds only hold the camera inside the map if
            // numeric boundaries and all four sides are turned on.
            if (_boundaries != null)
            {
                if (!_boundaries.UseNumericBoundaries || !_boundaries.UseTopBoundary ||
                !_boundaries.UseBottomBoundary || !_boundaries.UseLeftBoundary ||
                !_boundaries.UseRightBoundary)
                {
                    LogError("NOTE: CameraController will not stay properly in level bounds " +
                        "if UseNumericBoundaries is turned off or any of the boundary options!");
                }
            }
            else
            {
                LogError("ProCamera2D's NumericBoundaries component not hooked up in the inspector!");
            }

            if (_gameSettings != null)
            {
                // The killer-follow pause comes from settings; if settings are missing it falls
                // back to 2 seconds so the coroutine still has a wait object.
                _killerFollowDelay = new WaitForSeconds(_gameSettings.CameraSettings.KillerFollowDelay);
            }
            else
            {
                LogError("GameSettings failed to inject into CameraController!");

                _killerFollowDelay = new WaitForSeconds(2.0f);
            }
            

            if (_playerShotFiredSignal != null)
            {
                _playerShotFiredSignal.Register(OnWeaponFired);
            }
            else
            {
                LogError("WeaponFiredSignal failed to inject into CameraController!");
            }

            if (_projectileExplodedSignal != null)
            {
                _projectileExplodedSignal.Register(OnProjectileExploded);
            }
            else
            {
                LogError("ProjectileExplodedSignal failed to inject into CameraController!");
            }

            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.Register(OnPlayerKilled);
            }
            else
            {
                _logger.LogError("_actorSpawned failed to inject into CameraController!");
            }

            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Register(OnGameStateChanged);
            }
            else
            {
                _logger.LogError("_actorSpawned failed to inject into CameraController!");
            }

            if (_arenaLoadedSignal != null)
            {
                _arenaLoadedSignal.Register(OnArenaLoaded);
            }
            else
            {
                _logger.LogError("_arenaLoadedSignal failed to inject into CameraController!");
            }

            if (_spectateRequestGrantedSignal != null)
            {
                _spectateRequestGrantedSignal.Register(OnSpectateRequestGranted);
            }
            else
            {
                _logger.LogError($"{nameof(_spectateRequestGrantedSignal)} is null!");
            }

            if (_dataService == null)
            {
                LogError("Data service not injected!");
            }

            if (_visualDataService == null)
            {
                LogError("Visual data service isn't valid!");
            }

            // ReferenceEquals checks only whether the references were assigned at all, without
            // Unity's overloaded null comparison.
            if (!ReferenceEquals(_camera, null) && !ReferenceEquals(_proCamera, null) && !ReferenceEquals(_gameSettings, null))
            {
                //hotfix for ipads
                float aspectZoomModifier = 1.0f;
                // A non-16:9 screen scales both zoom levels. At 4:3 (about 1.333) the gap to 1.778
                // is 0.444, so with AspectRatioZoomModifier 0.5 the modifier is 1.222 and the view
                // is 22% larger. Screens wider than 16:9 get a modifier below 1.
                float aspectRatio = _camera.aspect;
                if (!Mathf.Approximately(aspectRatio, 16.0f / 9.0f) && _gameSettings != null)
                {
                    aspectZoomModifier = 1.0f + ((16.0f / 9.0f) - aspectRatio) * _gameSettings.CameraSettings.AspectRatioZoomModifier;
                }

                _playerZoomLevel = _gameSettings.CameraSettings.PlayerZoomCameraSize * aspectZoomModifier;
                _playerMaxZoomLevel = _gameSettings.CameraSettings.PlayerMaxZoomCameraSize * aspectZoomModifier;

                // Four position influences and two zoom influences share this object and this
                // ProCamera2D. Each takes its limits or smoothing from its own CameraSettings
                // entry.
                _aimRotationInfluence = gameObject.AddComponent<CameraPositionInfluence>();
                _aimRotationInfluence.ProCamera2D = _proCamera;
                _aimRotationInfluence.Data = _gameSettings.CameraSettings.PlayerAimInfluence;

                _gunfireInfluence = gameObject.AddComponent<CameraPositionInfluence>();
                _gunfireInfluence.ProCamera2D = _proCamera;
                _gunfireInfluence.Data = _gameSettings.CameraSettings.PlayerGunfireInfluence;

                _characterVelocityInfluence = gameObject.AddComponent<CameraPositionInfluence>();
                _characterVelocityInfluence.ProCamera2D = _proCamera;
                _characterVelocityInfluence.Data = _gameSettings.CameraSettings.PlayerMovementInfluence;

                _enemyScanInfluence = gameObject.AddComponent<CameraPositionInfluence>();
                _enemyScanInfluence.ProCamera2D = _proCamera;
                _enemyScanInfluence.Data = _gameSettings.CameraSettings.EnemyScanInfluence;

                _enemyZoomInfluence = gameObject.AddComponent<CameraZoomInfluence>();
                _enemyZoomInfluence.ProCamera2D = _proCamera;
                _enemyZoomInfluence.ZoomInSmoothness = _gameSettings.CameraSettings.PlayerSmoothnessZoomIn;
                _enemyZoomInfluence.ZoomOutSmoothness = _gameSettings.CameraSettings.PlayerSmoothnessZoomOut;
                // Both zoom influences are limited to heights between the player zoom and the
                // maximum zoom; a player zoom of 5 gives a minimum height of 10.
                _enemyZoomInfluence.MinScreenHeight = _playerZoomLevel * ZoomScale;
                _enemyZoomInfluence.MaxScreenHeight = _playerMaxZoomLevel * ZoomScale;

                _characterVelocityZoomInfluence = gameObject.AddComponent<CameraZoomInfluence>();
                _characterVelocityZoomInfluence.ProCamera2D = _proCamera;
                _characterVelocityZoomInfluence.ZoomInSmoothness = _gameSettings.CameraSettings.PlayerSmoothnessZoomIn;
                _characterVelocityZoomInfluence.ZoomOutSmoothness = _gameSettings.CameraSettings.PlayerSmoothnessZoomOut;
                _characterVelocityZoomInfluence.MinScreenHeight = _playerZoomLevel * ZoomScale;
                _characterVelocityZoomInfluence.MaxScreenHeight = _playerMaxZoomLevel * ZoomScale;
            }

            // If the client service is missing, hasJoined stays false and Spectate is entered with
            // touch spectating allowed.
            bool hasJoined = false;
            if (_zalbenexClientService != null)
            {
                // The map rect and centre have to exist before ChangeState enters Spectate,
                // because that state centres on _mapCenter and sizes to _mapSize.height.
                UpdateArenaBounds();
                hasJoined = _zalbenexClientService.LocalPlayerHasJoined;
            }
            else
            {
                LogError("_zalbenexClientService isn't valid!");
            }

            if (_disconnectSignal != null)
            {
                _disconnectSignal.Event += OnDisconnected;
            }
            else
            {
                LogError("Unable to find disconnect signal!");
            }

            if (_playerCreatedSignal != null)
            {
                _playerCreatedSignal.Register(OnPlayerCreated);
            }
            else
            {
                LogError("_playerCreatedSignal failed to be injected");
            }

            _inGameMenuSignal.Event += OnInGameMenuChanged;

            // The handlers are stored as fields before ChangeState runs, because entering Spectate
            // subscribes these exact fields to the input service.
            _touchDownHandler = OnTouchDown;
            _touchUpHandler = OnTouchUp;
            _touchDragHandler = OnTouchDrag;

            // Touch spectating is requested only when the local player has not joined yet. Entry
            // happens here in any case, since the state starts as None.
            ChangeState(CameraState.Spectate, requestedSpectateAccess: !hasJoined);
            // Runs after Spectate is entered, because EnterState writes the previous
            // _currentZoomSetting (still 0) to the audio mirror, and this call then replaces it
            // with the arena's value.
            InitSpectateModeZoomSetting();
        }

        /// <summary>
        /// Runs after the arena dependency is delivered and hands its parallax layers and
        /// background colour to SetDisplaySettings.
        /// </summary>
        public void DelayedInitialize()
        {
            if (_arena != null)
            {
                SetDisplaySettings(_arena.ParallaxLayers, _arena.BackgroundColor);
            }
            else
            {
                LogError("Arena failed to inject into CameraController!");
            }
        }

        /// <summary>
        /// Runs after regular ticks every frame: it updates the influences, fades the audio, moves
        /// the parallax layers and handles spectate follow timing.
        /// </summary>
        public void LateTick()
        {
            if (_currentState == CameraState.FollowPlayer)
            {
                // For SpawnCooldownDuration after each spawn, only the timer advances and the
                // influence offsets stay as they were; after that UpdateInputInfluences runs every
                // frame.
                if (_spawnCooldown >= SpawnCooldownDuration)
                {
                    UpdateInputInfluences();
                }
                else
                {
                    _spawnCooldown += Time.deltaTime;
                }
            }

            //this handles the stereo fading in as the spectate mode closes.
            if (_currentState != CameraState.Spectate && _audioMirror != null)
            {
                // Outside Spectate, RatioZ eases toward 1 by lerping from its current value with t
                // equal to elapsed time over PlayerZoomTransitionTime. With a 1 s transition, t is
                // 0.5 at half a second, and RatioZ reaches 1 once t reaches 1.
                float ratioZ = _audioMirror.RatioZ;

                if (ratioZ < 1.0f)
                {
                    _cinematicDuration += Time.deltaTime;
                    _audioMirror.RatioZ = Mathf.Lerp(ratioZ, 1.0f, _cinematicDuration / _gameSettings.CameraSettings.PlayerZoomTransitionTime);
                }
            }

            // Runs in every state, so the layers follow the camera during cinematics and
            // spectating too.
            UpdateBackground();

            if (_currentSpectatorFollowTarget != null)
            {
                // When the respawn delay set by OnFacadeSpawned has passed, the fixed position
                // target loses its influence and the pawn's renderer is added back as a target.
                // Resetting _spawnTime makes this happen once.
                if (_spawnTime > 0.0f && Time.time > _spawnTime)
                {
                    _proCamera.AdjustCameraTargetInfluence(_cameraPositionCache, 0.0f, 0.0f, 1.0f);
                    _proCamera.AddCameraTarget(_currentSpectatorFollowTarget.transform, 1.0f, 1.0f, 1.0f);
                    _spawnTime = 0.0f;
                }

                // Ends the pinch-zoom guard once the short delay after a touch-up has passed.
                if (_zoomEndTimer > 0.0f && Time.time > _zoomEndTimer)
                {
                    _zoomStarted = false;
                    _zoomEndTimer = 0.0f;
                }

                if (_touchPanAndZoom != null)
                {
                    // Touch zoom is advanced manually each frame while a spectated pawn is
                    // followed.
                    _touchPanAndZoom.AdjustSize(Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Removes the signal and event subscriptions made earlier, destroys the helper objects and
        /// the audio mirror, and returns the audio listener to the origin.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_localPlayerCreatedSignal != null)
            {
                _localPlayerCreatedSignal.UnRegister(OnLocalPlayerCreated);
            }

            if (_cameraPositionCache != null)
            {
                Destroy(_cameraPositionCache);
            }

            if (_spawnPositionCache != null)
            {
                Destroy(_spawnPositionCache);
            }

            if (_playerShotFiredSignal != null)
            {
                _playerShotFiredSignal.UnRegister(OnWeaponFired);
            }

            if (_projectileExplodedSignal != null)
            {
                _projectileExplodedSignal.UnRegister(OnProjectileExploded);
            }

            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.UnRegister(OnPlayerKilled);
            }

            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.UnRegister(OnGameStateChanged);
            }

            if (_spectateRequestGrantedSignal != null)
            {
                _spectateRequestGrantedSignal.UnRegister(OnSpectateRequestGranted);
            }

            // The listener was being moved by the mirror, so it is put back at the origin before
            // the mirror is destroyed.
            if (_audio != null && _audio.AudioListener != null)
            {
                _audio.AudioListener.transform.position = Vector3.zero;
            }

            if (_audioMirror != null)
            {
                Destroy(_audioMirror);
            }

            if (_disconnectSignal != null)
            {
                _disconnectSignal.Event -= OnDisconnected;
            }

            if (_entityFacadeRemovedSignal != null)
            {
                _entityFacadeRemovedSignal.UnRegister(OnEntityFacadeRemoved);
            }

            if (_playerCreatedSignal != null)
            {
                _playerCreatedSignal.UnRegister(OnPlayerCreated);
            }

            if (_inGameMenuSignal != null)
            {
                _inGameMenuSignal.Event -= OnInGameMenuChanged;
            }

            _localPlayerCreatedSignal = null;
            _localPlayerDestroyedSignal = null;
            _playerShotFiredSignal = null;
            _projectileExplodedSignal = null;
            _pawnKilledSignal = null;
            _gameStateChangedSignal = null;
            _gameSettings = null;
            _arena = null;
            _dataService = null;
            _visualDataService = null;
            _zalbenexClientService = null;
            _disconnectSignal = null;
            _entityFacadeRemovedSignal = null;
            // Runs before the handler fields are nulled, because the input events can only be
            // unsubscribed through these same delegates.
            DisableSpectateModePlayerFollow();
            _touchDownHandler = null;
            _touchUpHandler = null;
            _touchDragHandler = null;
        }
        #endregion

        //This function handles the camera view and background displaying.
        private void SetDisplaySettings(List<ArenaParallaxObject> parallaxLayers, Color backgroundColor)
        {
            if (_camera != null)
            {
                // The arena's background colour becomes the camera's clear colour even when the
                // arena has no parallax layers.
                _camera.backgroundColor = backgroundColor;

                // The layer list is kept only when it has entries; otherwise _parallaxObjects
                // stays null and UpdateBackground does nothing.
                if (parallaxLayers != null && parallaxLayers.Count > 0)
                {
                    _parallaxObjects = parallaxLayers;

                    if (_parallaxObjects != null)
                    {
                        for (int i = 0; i < _parallaxObjects.Count; i++)
                        {
                            if (_parallaxObjects[i] != null)
                            {
                                // Each non-null layer gets Setup here before UpdateBackground
                                // starts moving and scaling it.
                                _parallaxObjects[i].Setup();
                            }
                        }
                    }
                }
            }
        }

        //update the level/arena bound based on tilemap, and lock camera position within those bounds
        private void UpdateArenaBounds()
        {
            // Without a game instance the bounds, map rect and centre keep their previous values,
            // which are zero on the first call.
            if (_zalbenexClientService == null || _zalbenexClientService.GameInstance == null)
            {
                return;
            }

            // The map rect is built from the centre and half-sizes: a centre of (0,0) with extents
            // (50,30) gives x -50, y -30, width 100 and height 60.
            AABB2D mapBounds = _zalbenexClientService.MapBounds;
            Vector2D mapCenter = mapBounds.Center;
            Vector2D extents = mapBounds.Extents;
            _mapCenter = new Vector2(mapCenter.X, mapCenter.Y);
            _mapSize = new Rect(mapCenter.X - extents.X, mapCenter.Y - extents.Y, extents.X * 2.0f, extents.Y * 2.0f);

            if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_camera, null))
            {
                // Measures the world-space screen size at the distance given by the camera's
                // negated z and at one unit less; half of each difference becomes the inset
                // applied to each edge.
                Vector2 bottomScreenSize = Utils.GetScreenSizeInWorldCoords(_camera, -_camera.transform.position.z - 1.0f);
                Vector2 topScreenSize = Utils.GetScreenSizeInWorldCoords(_camera, -_camera.transform.position.z);

                float horizontalScreenSizeDiff = (topScreenSize.x - bottomScreenSize.x) / 2.0f;
                float verticalScreenSizeDiff = (topScreenSize.y - bottomScreenSize.y) / 2.0f;

                //setup the boundary
                _boundaries.TopBoundary = _mapSize.y + _mapSize.height - verticalScreenSizeDiff;
                // Each side of the map rect is pulled inward by that inset: left and bottom move
                // up by it, right and top move down by it.
                _boundaries.LeftBoundary = _mapSize.x + horizontalScreenSizeDiff;
                _boundaries.BottomBoundary = _mapSize.y + verticalScreenSizeDiff;
                _boundaries.RightBoundary = _mapSize.x + _mapSize.width - horizontalScreenSizeDiff;
            }

            //to help offset the center of the camera!
            _mapCenter = _mapSize.center;

            // The position cache is moved to the map centre with its z kept, ready for states that
            // target it.
            if (_cameraPositionCache != null)
            {
                _cameraPositionCache.localPosition = new Vector3(_mapCenter.x, _mapCenter.y, _cameraPositionCache.localPosition.z);
            }
        }

        /// <summary>
        /// Passes straight through to PerformShake with the same arguments.
        /// </summary>
        private void Explosion(Vector3 position, float effectiveRadius, float intensity, int shakeIndex)
        {
            PerformShake(position, effectiveRadius, intensity, shakeIndex);
        }

        /// <summary>
        /// Shakes only the local player's view, and only when the explosion lies within the scaled
        /// radius and the preset index exists.
        /// </summary>
        private void PerformShake(Vector3 position, float effectiveRadius, float intensity, int shakeIndex)
        {
            //perform shake
            if (_shake != null && _transform != null && !ReferenceEquals(_localPlayer, null))
            {
                // The distance is measured in the x/y plane, because the push vector is assigned
                // to a Vector2, which drops z.
                Vector3 playerPos = _localPlayer.Transform.position;
                Vector2 pushVector = position - playerPos;
                float distance = pushVector.magnitude;
                // Worked case: radius 3 with ShakeFeltDistanceModifier 2 gives 6; an explosion 3
                // away gives a ratio of 0.5 and a multiplier of 1 - 0.25 = 0.75.
                float actualEffectiveRadius = effectiveRadius * _gameSettings.CameraSettings.ShakeFeltDistanceModifier;

                if (distance < actualEffectiveRadius &&
                    shakeIndex < _shake.ShakePresets.Count)
                {
                    var preset = _shake.ShakePresets[shakeIndex];

                    if (preset != null)
                    {
                        // The shake angle is the angle of the vector from player to explosion, in
                        // degrees plus 90, added to the preset's own initial angle.
                        float direction = MathUtility.GetAngle(pushVector) * Mathf.Rad2Deg + 90.0f;
                        float multiplier = Mathf.Clamp01(distance / actualEffectiveRadius);
                        // A quadratic falloff: full strength at the player, zero at the edge of
                        // the radius.
                        multiplier = 1.0f - multiplier * multiplier;

                        // Strength also scales with the projectile's knockback and the global
                        // ShakeIntensity. Duration and rotation scale only with the falloff.
                        float strengthMultiplier = multiplier * intensity * _gameSettings.CameraSettings.ShakeIntensity;
                        // A random factor between -1 and 1 sets both the direction and the size of
                        // the rotational kick.
                        float randomAngleMultiplier = UnityEngine.Random.Range(-1.0f, 1.0f);
                        _shake.Shake(preset.Duration * multiplier, preset.Strength * strengthMultiplier, preset.Vibrato, preset.Randomness, preset.InitialAngle + direction, preset.Rotation * multiplier * randomAngleMultiplier, preset.Smoothness, preset.IgnoreTimeScale);
                    }
                }
            }
        }
        #region State Machine
        /// <summary>
        /// Does nothing without ProCamera2D or settings. Entering the current state again happens
        /// only when requestedSpectateAccess is set, which lets a spectate grant turn on touch
        /// controls while already spectating.
        /// </summary>
        private void ChangeState(CameraState newState, bool requestedSpectateAccess = false)
        {
            if (_proCamera != null && _gameSettings != null)
            {
                if (newState != _currentState || requestedSpectateAccess)
                {
                    ExitState(_currentState);
                    EnterState(newState, requestedSpectateAccess);

                    //state transition completed
                    _currentState = newState;
                }
            }
        }

        /// <summary>
        /// Removes all camera targets first, so each case starts from an empty target list and adds
        /// only what it needs.
        /// </summary>
        private void EnterState(CameraState state, bool spectateRequested)
        {
            UnfollowAllTargets();

            switch (state)
            {
                case CameraState.Spectate:
                {
                    // Remembers whether touch spectating was granted so OnInGameMenuChanged can
                    // turn the controls back on when the menus close.
                    _spectateAllowed = spectateRequested;
                    // Touch input and removed-entity tracking are attached only for a granted
                    // spectate, and not while the navigation bar menu is open.
                    if (spectateRequested && _inGameMenuSignal.InMenus != InGameMenuSignalType.NavigationBar)
                    {
                        if (_inputService != null)
                        {
                            _inputService.TouchDown += _touchDownHandler;
                            _inputService.TouchUp += _touchUpHandler;
                            _inputService.TouchDrag += _touchDragHandler;
                        }

                        if (_entityFacadeRemovedSignal != null)
                        {
                            _entityFacadeRemovedSignal.Register(OnEntityFacadeRemoved);
                        }
                        else
                        {
                            LogWarning($"_entityFacadeRemovedSignal is null when registering during spectate mode.");
                        }

                        if (!ReferenceEquals(_touchPanAndZoom, null))
                        {
                            _touchPanAndZoom.enabled = true;
                        }
                    }

                    // Whether or not spectating was granted, the camera jumps to the map centre
                    // and the view is sized to the whole map height.
                    if (_cameraPositionCache != null)
                    {
                        _cameraPositionCache.localPosition = new Vector3(_mapCenter.x, _mapCenter.y, _cameraPositionCache.localPosition.z);
                    }

                    _proCamera.UpdateScreenSize(_mapSize.height);
                    _proCamera.MoveCameraInstantlyToPosition(_mapCenter);
                    if (!ReferenceEquals(_audioMirror, null))
                    {
                        // Applies the per-arena audio ratio for the zoomed-out view.
                        _audioMirror.RatioZ = _currentZoomSetting;
                    }

                    // Clears the player-driven offsets, which UpdateInputInfluences does not
                    // update outside FollowPlayer.
                    EaseInfluencesOut();

                    break;
                }
                case CameraState.SpawnCinematic:
                {
                    if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_cinematic, null))
                    {
                        _proCamera.Reset(true, false, true);

                        _cinematic.CinematicTargets.Clear();
                        // A single cinematic target: eases to the spawn point over
                        // PlayerZoomTransitionTime with no hold, ending at the player zoom level.
                        _cinematic.AddCinematicTarget(_spawnPositionCache, 
                            _gameSettings.CameraSettings.PlayerZoomTransitionTime, 
                            0.0f, _playerZoomLevel, EaseType.EaseOutQuint);

                        _cinematic.Play();
                        // Restarts the timer that LateTick uses to fade the audio RatioZ back to
                        // 1.
                        _cinematicDuration = 0.0f;
                    }

                    break;
                }
                case CameraState.FollowPlayer:
                {
                    // Leaving spectate for play stops watching for removed entities and drops any
                    // spectated pawn and its subscriptions.
                    if (_entityFacadeRemovedSignal != null)
                    {
                        _entityFacadeRemovedSignal.UnRegister(OnEntityFacadeRemoved);
                    }
                    else
                    {
                        LogWarning($"_entityFacadeRemovedSignal is null when registering during spectate mode.");
                    }
                    UnlockSpectateModeTarget();
                    if (_currentSpectatorFollowFacade != null)
                    {
                        _currentSpectatorFollowFacade.FacadeDied -= OnFacadeDied;
                        _currentSpectatorFollowFacade.FacadeSpawned -= OnFacadeSpawned;
                    }
                    if (!ReferenceEquals(_touchPanAndZoom, null))
                    {
                        _touchPanAndZoom.enabled = false;
                    }

                    // Requires a local pawn; without one the camera is left with no targets,
                    // because they were all removed above.
                    if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_localPlayer, null))
                    {
                        _proCamera.Reset(true, true, true);
                        _proCamera.UpdateScreenSize(_playerZoomLevel);

                        // The handle is kept so OnLocalPlayerCreated can retarget it if a new
                        // local pawn appears while it exists.
                        _playerTarget = _proCamera.AddCameraTarget(_localPlayer.Transform);
                    }

                    break;
                }
                case CameraState.FollowKiller:
                {
                    if (!ReferenceEquals(_touchPanAndZoom, null))
                    {
                        _touchPanAndZoom.enabled = false;
                    }

                    // Stops any earlier coroutine first, so only one killer follow runs at a time.
                    if (_followKillerCoroutine != null)
                    {
                        StopCoroutine(_followKillerCoroutine);
                        _followKillerCoroutine = null;
                    }

                    _followKillerCoroutine = StartCoroutine(DoFollowKiller());

                    break;
                }
                case CameraState.LastPlayerPosition:
                {
                    // Pins the camera where the local pawn was when it died, using the position
                    // cache as a fixed target.
                    if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_cameraPositionCache, null) && 
                        !ReferenceEquals(_localPlayer, null))
                    {
                        EaseInfluencesOut();

                        _cameraPositionCache.localPosition = _localPlayer.Transform.position;
                        _proCamera.AddCameraTarget(_cameraPositionCache);
                    }

                    break;
                }
                case CameraState.None:
                {
                    // Returns the camera to the map centre with the influences cleared.
                    if (!ReferenceEquals(_proCamera, null) && !ReferenceEquals(_cameraPositionCache, null))
                    {
                        EaseInfluencesOut();

                        _proCamera.RemoveAllCameraTargets(0.5f);

                        _cameraPositionCache.localPosition = _mapCenter;
                        _proCamera.AddCameraTarget(_cameraPositionCache);
                    }

                    break;
                }
                default:
                {
                    LogError($"Unsupported CameraState: {state}");
                    break;
                }
            }
        }

        /// <summary>
        /// Only Spectate, FollowKiller and SpawnCinematic have anything to clean up; the other
        /// states need nothing on exit.
        /// </summary>
        private void ExitState(CameraState state)
        {
            switch (state)
            {
                case CameraState.Spectate:
                {
                    if (!ReferenceEquals(_touchPanAndZoom, null))
                    {
                        _touchPanAndZoom.enabled = false;
                    }

                    // Detaches the touch handlers so spectate selection stops reacting once the
                    // state is left.
                    DisableSpectateModePlayerFollow();

                    break;
                }
                case CameraState.FollowKiller:
                {
                    // Stops listening for the killer's despawn and forgets the killer, so a later
                    // death starts fresh.
                    if (_killer != null)
                    {
                        _killer.PawnDespawned -= OnKillerDespawned;
                    }

                    if (_followKillerCoroutine != null)
                    {
                        StopCoroutine(_followKillerCoroutine);
                    }

                    _followKillerCoroutine = null;
                    _killer = null;

                    break;
                }
                case CameraState.SpawnCinematic:
                {
                    if (!ReferenceEquals(_cinematic, null))
                    {
                        _cinematic.Stop();
                        _cinematic.CinematicTargets.Clear();
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Removes every target at once, with a duration of 0, and drops the stored player target
        /// handle.
        /// </summary>
        private void UnfollowAllTargets()
        {
            if (_proCamera != null)
            {
                _proCamera.RemoveAllCameraTargets(0.0f);
                _playerTarget = null;
            }
        }

        /// <summary>
        /// Zeroes the position offsets, pins the camera on the local pawn's last position, waits
        /// KillerFollowDelay, and then, if the killer is still alive, adds the killer as a target
        /// over KillerFocusTime while easing the pinned target's influence to zero so the view pans
        /// across.
        /// </summary>
        private IEnumerator DoFollowKiller()
        {
            if (_proCamera != null && _gameSettings != null)
            {
                if (_aimRotationInfluence != null)
                {
                    _aimRotationInfluence.SetOffset(Vector2.zero);
                }

                if (_gunfireInfluence != null)
                {
                    _gunfireInfluence.SetOffset(Vector2.zero);
                }

                if (_characterVelocityInfluence != null)
                {
                    _characterVelocityInfluence.SetOffset(Vector2.zero);
                }

                if (_enemyScanInfluence != null)
                {
                    _enemyScanInfluence.SetOffset(Vector2.zero);
                }

                if (_cameraPositionCache != null && _transform != null && _localPlayer != null)
                {
                    // The cache takes the local pawn's local position and becomes the target, so
                    // the camera stays still during the delay.
                    _cameraPositionCache.localPosition = _localPlayer.transform.localPosition;
                    _playerTarget = _proCamera.AddCameraTarget(_cameraPositionCache);
                }

                yield return _killerFollowDelay;

                if (_killer != null && _killer.IsAlive)
                {
                    _proCamera.AddCameraTarget(_killer.Transform, 1.0f, 1.0f, _gameSettings.CameraSettings.KillerFocusTime);
                    // Zooms back to the player zoom level, with ZoomScale as the second argument
                    // and ease-out quint.
                    _proCamera.UpdateScreenSize(_playerZoomLevel, 
                        ZoomScale, EaseType.EaseOutQuint);

                    if (_playerTarget != null)
                    {
                        _proCamera.AdjustCameraTargetInfluence(_playerTarget, 0.0f, 0.0f, _gameSettings.CameraSettings.KillerFocusTime);
                    }
                }
            }

            // Cleared when the coroutine finishes, so later checks see no running coroutine.
            _followKillerCoroutine = null;
        }

        //adjust input influences!
        private void UpdateInputInfluences()
        {
            if (_localPlayer != null)
            {
                // The pawn's angle is converted to a Y-up angle and then to radians for the Cos
                // and Sin calls below.
                float currentAngle = MathUtility.ConvertNeonToYUpAngle(_localPlayer.Angle) * Mathf.Deg2Rad;

                //update aiming influence
                if (_aimRotationInfluence != null)
                {
                    Vector3 currentAimOffset = Vector3.zero;

                    // The look-ahead applies only while aiming or firing: 0.8 for weapons that can
                    // aim, 0.4 for one-shot weapons with a ShootRelease of 0, and 0.6 otherwise.
                    // Aiming straight up with an aimable weapon gives an offset of (0, 0.8).
                    if (_localPlayer.IsAiming || _localPlayer.IsFiring)
                    {
                        float minOffsetModifier = 0.0f;

                        if (_localPlayer.CanAim)
                        {
                            minOffsetModifier = 0.8f;
                        }
                        else if (_localPlayer.HasOneShotWeapon && _localPlayer.CurrentWeapon.ShootRelease == 0)
                        {
                            minOffsetModifier = 0.4f;
                        }
                        else
                        {
                            minOffsetModifier = 0.6f;
                        }

                        // Cosine requires us to use radians
                        currentAimOffset.x = MathUtility.Cos(currentAngle);
                        currentAimOffset.y = MathUtility.Sin(currentAngle);
                        currentAimOffset *= minOffsetModifier;
                    }

                    _aimRotationInfluence.SetOffset(currentAimOffset);
                }

                //update gunfire influence
                if (_gunfireInfluence != null)
                {
                    Vector3 currentGunfireOffset = Vector3.zero;

                    // Recoil pushes opposite the aim direction for exactly one update; the flag
                    // set in OnWeaponFired is used up here.
                    if (_hasShotImpulse)
                    {
                        currentGunfireOffset.x = -MathUtility.Cos(currentAngle);
                        currentGunfireOffset.y = -MathUtility.Sin(currentAngle);
                        _hasShotImpulse = false;
                    }

                    _gunfireInfluence.SetOffset(currentGunfireOffset);
                }

                //update velocity influence
                if (_characterVelocityInfluence != null && _characterVelocityZoomInfluence != null)
                {
                    // Movement shifts the camera along the velocity direction, while the zoom
                    // grows with speed.
                    Vector2 localVelocity = _localPlayer.LocalVelocity;
                    _characterVelocityInfluence.SetOffset(localVelocity.normalized);
                    _characterVelocityZoomInfluence.SetMagnitude(localVelocity.magnitude);
                }

                if (_enemyScanInfluence != null)
                {
                    Vector3 enemyInfluenceOffset = Vector3.zero;

                    //cache this to temp var
                    float maxEnemyScanDistance = _gameSettings.CameraSettings.MaxEnemyScanDistance;
                    //precalculate this too? avoids the calculation
                    float maxDistanceForSqr = maxEnemyScanDistance * maxEnemyScanDistance;

                    // Both values are squared distances. The closest starts at the squared scan
                    // range, so any enemy counted replaces it.
                    float furthestOf2Enemies = 0.0f;
                    float closestDistance = maxDistanceForSqr;

                    _enemyPositions.Clear();
                    _enemyDistances.Clear();

                    //calculate the enemy positions!
                    ReadOnlyCollection<PawnFacade> pawnFacades = _zalbenexClientService.PawnFacades;
                    for (int i = 0; i < pawnFacades.Count; i++)
                    {
                        PawnFacade pawnFacade = pawnFacades[i];
                        // Counts only other pawns that are alive, not ghosted and on another team.
                        if (pawnFacade != _localPlayer && pawnFacade.IsAlive && !pawnFacade.IsGhosted && !pawnFacade.CompareTeam(_localPlayer))
                        {
                            // Offsets are relative to the local pawn, and squared distances avoid
                            // a square root for each pawn.
                            Vector3 enemyPosition = pawnFacade.Position - _localPlayer.Position;
                            float enemyDistanceSquared = enemyPosition.sqrMagnitude;
                            if (enemyDistanceSquared < maxDistanceForSqr)
                            {
                                _enemyPositions.Add(enemyPosition);
                                _enemyDistances.Add(enemyDistanceSquared);

                                if (enemyDistanceSquared > furthestOf2Enemies)
                                {
                                    furthestOf2Enemies = enemyDistanceSquared;
                                }

                                if (enemyDistanceSquared < closestDistance)
                                {
                                    closestDistance = enemyDistanceSquared;
                                }
                            }
                        }
                    }

                    int enemyCount = _enemyPositions.Count;
                    if (enemyCount > 0)
                    {
                        for (int i = 0; i < enemyCount; i++)
                        {
                            // Each enemy's offset is weighted by closest over its own squared
                            // distance and averaged. With enemies at (3,0) and (0,6) the squared
                            // distances are 9 and 36, the weights 1 and 0.25, and the sum is (1.5,
                            // 0.75).
                            float proximityFactor = closestDistance / _enemyDistances[i];
                            enemyInfluenceOffset += proximityFactor * _enemyPositions[i] / enemyCount;
                        }

                        // Dividing by the maximum zoom level scales the sum down; at a level of
                        // 10, (1.5, 0.75) becomes (0.15, 0.075).
                        enemyInfluenceOffset /= _playerMaxZoomLevel;
                    }

                    _enemyScanInfluence.SetOffset(enemyInfluenceOffset);
                    
                    if (_enemyZoomInfluence != null)
                    {
                        // The largest squared distance over the squared range gives a value from 0
                        // to 1 for the zoom; with a range of 10, 36 / 100 gives 0.36.
                        float enemyMagnitude = furthestOf2Enemies / maxDistanceForSqr;
                        _enemyZoomInfluence.SetMagnitude(enemyMagnitude);
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes every offset and zoom magnitude, so states that do not update the influences are
        /// not pushed by stale values.
        /// </summary>
        private void EaseInfluencesOut()
        {
            if (_gunfireInfluence != null)
            {
                _gunfireInfluence.SetOffset(Vector2.zero);
            }

            if (_aimRotationInfluence != null)
            {
                _aimRotationInfluence.SetOffset(Vector2.zero);
            }

            if (_characterVelocityInfluence != null)
            {
                _characterVelocityInfluence.SetOffset(Vector2.zero);
            }

            if (_characterVelocityZoomInfluence != null)
            {
                _characterVelocityZoomInfluence.SetMagnitude(0.0f);
            }

            if (_enemyScanInfluence != null)
            {
                _enemyScanInfluence.SetOffset(Vector2.zero);
            }

            if(_enemyZoomInfluence != null)
            {
                _enemyZoomInfluence.SetMagnitude(0.0f);
            }
        }

        /// <summary>
        /// Shifts each layer away from its original position by the camera's offset from the map
        /// centre times the layer speed, and scales it by the current zoom.
        /// </summary>
        private void UpdateBackground()
        {
            if (_parallaxObjects != null && _parallaxObjects.Count > 0)
            {
                for (int i = 0; i < _parallaxObjects.Count; i++)
                {
                    ArenaParallaxObject backgroundData = _parallaxObjects[i];
                    if (backgroundData != null && backgroundData.Transform != null && _arena != null && _cameraTransform != null)
                    {
                        //we need the camera position relative to the center of the map
                        float offsetX = ((_cameraTransform.localPosition.x - _mapCenter.x) * backgroundData.Speed);
                        // At camera x = 20, map centre 0 and speed 0.5, the layer moves 10 units
                        // from its original x.
                        float offsetY = ((_cameraTransform.localPosition.y - _mapCenter.y) * backgroundData.Speed);

                        _lastUsedParallaxPosition.x = backgroundData.OriginalPosition.x + offsetX;
                        _lastUsedParallaxPosition.y = backgroundData.OriginalPosition.y + offsetY;

                        backgroundData.Transform.localPosition = _lastUsedParallaxPosition;

                        //update scaling
                        if (_gameSettings != null && _camera != null)
                        {
                            // The scale is a lerp from 1 toward twice the ratio of orthographic
                            // size to player zoom, with speed as t; at the player zoom with speed
                            // 0.5 that is a lerp from 1 to 2, giving 1.5.
                            float scaleMod = Mathf.Lerp(1.0f, (_camera.orthographicSize / _playerZoomLevel) * ZoomScale, backgroundData.Speed);
                            _lastUsedParallaxScale.x = backgroundData.OriginalScale.x * scaleMod;
                            _lastUsedParallaxScale.y = backgroundData.OriginalScale.y * scaleMod;
                            backgroundData.Transform.localScale = _lastUsedParallaxScale;
                        }
                    }


                }
            }
        }
        #endregion

        #region Event Callbacks

        /// <summary>
        /// Reacts only to the local pawn's death. With an instigator whose pawn facade is found,
        /// the camera follows the killer; when no facade matches it returns and the state is
        /// unchanged. Without an instigator it holds the last position.
        /// </summary>
        private void OnPlayerKilled(BasePlayerController player, BasePlayerController instigator, KillInfo info)
        {
            if (_localPlayer != null && player != null && player.PlayerID == _localPlayer.PlayerID)
            {
                if (instigator != null)
                {
                    for (int i = 0; i < _zalbenexClientService.PawnFacades.Count; ++i)
                    {
                        PawnFacade spawnedActor = _zalbenexClientService.PawnFacades[i];
                        if (spawnedActor.PlayerID == instigator.PlayerID)
                        {
                            _killer = spawnedActor;
                            // Subscribed before the state change, so a killer that despawns while
                            // followed ends the follow.
                            _killer.PawnDespawned += OnKillerDespawned;

                            ChangeState(CameraState.FollowKiller);
                            break;
                        }
                    }

                    return;
                }

                ChangeState(CameraState.LastPlayerPosition);
            }
        }

        /// <summary>
        /// Keeps the new local pawn and listens for its spawns. An existing player target is
        /// pointed at the new transform instead of being re-added.
        /// </summary>
        private void OnLocalPlayerCreated(PawnFacade player)
        {
            if (player != null)
            {
                _localPlayer = player;
                _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned += OnLocalPlayerDespawned;

                if (_playerTarget != null && _localPlayer.Transform != null)
                {
                    _playerTarget.TargetTransform = _localPlayer.Transform;
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the old pawn's events before dropping the reference, so its later
        /// spawns no longer move the camera.
        /// </summary>
        private void OnLocalPlayerDestroyed()
        {
            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned -= OnLocalPlayerDespawned;
                _localPlayer = null;
            }
        }

        /// <summary>
        /// Every spawn restarts the influence cooldown. A ghosted spawn plays the cinematic toward
        /// the server position; a normal one follows the pawn directly.
        /// </summary>
        private void OnLocalPlayerSpawned(bool isGhosted)
        {
            _spawnCooldown = 0.0f;

            if (isGhosted)
            {
                _spawnPositionCache.position = _localPlayer.ServerPosition;
                ChangeState(CameraState.SpawnCinematic);
            }
            else
            {
                ChangeState(CameraState.FollowPlayer);
            }
        }

        private void OnLocalPlayerDespawned()
        {
        }

        /// <summary>
        /// The flag forces Spectate to be entered again even when already spectating, so touch
        /// controls attach once the request is granted.
        /// </summary>
        private void OnSpectateRequestGranted()
        {
            ChangeState(CameraState.Spectate, requestedSpectateAccess: true);
        }

        /// <summary>
        /// Runs the FollowKiller exit steps without changing _currentState: the coroutine stops and
        /// the killer is forgotten, but the state remains FollowKiller.
        /// </summary>
        private void OnKillerDespawned()
        {
            if (_killer != null)
            {
                _killer.PawnDespawned -= OnKillerDespawned;

                if (_currentState == CameraState.FollowKiller)
                {
                    ExitState(CameraState.FollowKiller);
                }
            }
        }

        /// <summary>
        /// Only the local pawn's shots count, and only weapons with knockback. A knockback of 2
        /// with a configured maximum of 0.5 sets both gunfire limits to 1.0 before the next update
        /// applies the recoil.
        /// </summary>
        private void OnWeaponFired(PawnFacade player)
        {
            if (_gameSettings != null && _localPlayer != null && player != null && player.PlayerID == _localPlayer.PlayerID)
            {
                float knockback = _localPlayer.CurrentWeapon.ShootKnockback;

                // Only apply the camera shake impulse if weapon actually had knockback
                if (knockback > 0.0f)
                {
                    float gunfireImpulseScale = knockback * _gameSettings.CameraSettings.PlayerGunfireInfluence.MaxHorizontalInfluence;
                    // The influence data is read, changed and written back through the Data
                    // property.
                    CameraInfluenceData gunfireData = _gunfireInfluence.Data;
                    gunfireData.MaxVerticalInfluence = gunfireImpulseScale;
                    gunfireData.MaxHorizontalInfluence = gunfireImpulseScale;
                    _gunfireInfluence.Data = gunfireData;
                    _hasShotImpulse = true;
                }
            }
        }

        /// <summary>
        /// Explosions shake the camera only while the local pawn is alive and no spawn cinematic is
        /// playing. They use shake preset 0, the projectile's damage radius and its hit knockback
        /// as intensity.
        /// </summary>
        private void OnProjectileExploded(ProjectileFacade projectile)
        {
            if (projectile != null && projectile.Transform != null && _gameSettings != null && 
                _localPlayer != null && _localPlayer.IsAlive && _cinematic != null && !_cinematic.IsPlaying)
            {
                Explosion(projectile.Transform.localPosition, projectile.DamageRadius, projectile.HitKnockback, 0);
            }
        }
        
        /// <summary>
        /// Ignored while spectating. Idle and Starting zoom out to the map height and return to
        /// None; GameOver returns to None; Progress leaves the camera to the spawn handlers.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            if (_currentState == CameraState.Spectate)
            {
                return;
            }

            switch (state)
            {
                case GameState.Idle:
                case GameState.Starting:
                {
                    // The zoom-out is started before the state change, and entering None does not
                    // resize the view, so the zoom-out continues.
                    _proCamera.UpdateScreenSize(_mapSize.height, ZoomScale, EaseType.EaseOutQuint);
                    ChangeState(CameraState.None);
                    break;
                }
                case GameState.Progress:
                {
                    break;
                }
                case GameState.GameOver:
                {
                    ChangeState(CameraState.None);
                    break;
                }
                default:
                {
                    break;
                }
            }
        }
        
        /// <summary>
        /// Bounds are recalculated for the new map before Spectate centres on it. Without the force
        /// flag this enters Spectate only when the camera is not already in it.
        /// </summary>
        private void OnArenaLoaded()
        {
            UpdateArenaBounds();
            ChangeState(CameraState.Spectate);
        }

        /// <summary>
        /// After a disconnect the camera returns to the map overview with touch pan and zoom turned
        /// off.
        /// </summary>
        private void OnDisconnected(ConnectionStatus obj, string message)
        {
            ChangeState(CameraState.Spectate);
            _touchPanAndZoom.enabled = false;
        }
        #endregion

        #region Spectator State

        /// <summary>
        /// Acts only when both the followed transform and its facade are set. It clears targets,
        /// gives free touch pan back, unsubscribes the facade handlers and cancels any pending
        /// re-follow.
        /// </summary>
        public void UnlockSpectateModeTarget()
        {
            if (_currentSpectatorFollowTarget != null && _currentSpectatorFollowFacade != null)
            {
                _proCamera.RemoveAllCameraTargets();
                if (!ReferenceEquals(_touchPanAndZoom, null))
                {
                    _touchPanAndZoom.enabled = true;
                    _touchPanAndZoom.TogglePan(true);
                    _touchPanAndZoom.RefreshPanAndZoomState();
                }

                _currentSpectatorFollowFacade.FacadeDied -= OnFacadeDied;
                _currentSpectatorFollowFacade.FacadeSpawned -= OnFacadeSpawned;
                _currentSpectatorFollowTarget = null;
                _currentSpectatorFollowFacade = null;
                _spawnTime = 0.0f;
            }
        }
        /// <summary>
        /// Looks up the last loaded map and takes its per-arena spectate audio ratio from
        /// CameraSettings, applying it to the mirror at once.
        /// </summary>
        private void InitSpectateModeZoomSetting()
        {
            if (_dataService != null &&  _arenaLoader != null && _gameSettings != null)
            {
                Map map = _dataService.GetMap(_arenaLoader.LastLoadedMapID);
                _currentZoomSetting = _gameSettings.CameraSettings.GetArenaSpecateSoundSetting(map.Asset);
                _audioMirror.RatioZ = _currentZoomSetting;
            }
        }

        /// <summary>
        /// Removes the three touch handlers; it is called on leaving Spectate, when the owner's
        /// player is created, and on destroy.
        /// </summary>
        private void DisableSpectateModePlayerFollow()
        {
            if (_inputService != null)
            {
                _inputService.TouchDown -= _touchDownHandler;
                _inputService.TouchUp -= _touchUpHandler;
                _inputService.TouchDrag -= _touchDragHandler;
            }
        }

        /// <summary>
        /// Outside Spectate this returns at once. Otherwise it casts a ray from the touch point and
        /// follows the first living pawn whose renderer bounds it hits, unless the drag that just
        /// ended released a target.
        /// </summary>
        private void OnTouchUp(InputEventData inputData)
        {
            if (_currentState != CameraState.Spectate)
            {
                return;
            }

            ReadOnlyCollection<PawnFacade> facades = _zalbenexClientService.PawnFacades;
            Ray ray = _proCamera.GameCamera.ScreenPointToRay(new Vector3(inputData.Position.x, inputData.Position.y, 0));
            bool findNewTarget = false;
            if (_invalidateCurrentFollowTarget)
            {
                findNewTarget = true;
                _invalidateCurrentFollowTarget = false;
            }

            bool found = false;

            if (!findNewTarget)
            {
                for (int i = 0; i < facades.Count; ++i)
                {
                    PawnFacade facade = facades[i];
                    Renderer renderer = facade.PlayerRenderer;
                    if (renderer == null)
                    {
                        LogWarning("Renderer was null when attempting to select a target to follow in spectator mode.");
                        continue;
                    }

                    if (!facade.IsAlive)
                    {
                        continue;
                    }

                    // Switching from one followed pawn to another removes the old target and both
                    // of its subscriptions; the first pick instead eases the view to 1.1 times the
                    // player zoom over 1 second.
                    if (renderer.bounds.IntersectRay(ray))
                    {
                        _proCamera.RemoveAllCameraTargets(0.5f);

                        if (_currentSpectatorFollowTarget != null)
                        {
                            if (_currentSpectatorFollowFacade != null)
                            {
                                _proCamera.RemoveCameraTarget(_currentSpectatorFollowTarget, 0.5f);
                                _currentSpectatorFollowFacade.FacadeDied -= OnFacadeDied;
                                _currentSpectatorFollowFacade.FacadeSpawned -= OnFacadeSpawned;
                            }
                        }
                        else
                        {
                            _proCamera.UpdateScreenSize(_playerZoomLevel * 1.1f, 1.0f, EaseType.EaseOutQuint);
                        }

                        _spawnTime = 0.0f;

                        found = true;
                        _currentSpectatorFollowFacade = facade;
                        // The renderer's transform is followed, which is why OnEntityFacadeRemoved
                        // compares against the renderer's transform.
                        _currentSpectatorFollowTarget = renderer.transform;
                        facade.FacadeDied += OnFacadeDied;

                        _proCamera.AddCameraTarget(_currentSpectatorFollowTarget, 1.0f, 1.0f, 0.5f);
                        break;
                    }
                }
            }

            // Pan is turned off while a pawn is followed and turned back on when the touch hit
            // nothing.
            _touchPanAndZoom.TogglePan(!found);

            // When this touch ended a pinch, the zoom guard is set to clear shortly after, in
            // LateTick.
            if (_zoomStarted)
            {
                _zoomEndTimer = Time.time + AllowDragAfterZoomTimer;
            }
        }

        /// <summary>
        /// When the followed pawn dies, the camera stays where it is, using the position cache, and
        /// waits for a respawn instead of another death.
        /// </summary>
        private void OnFacadeDied(PawnFacade facade)
        {
            _cameraPositionCache.localPosition = _proCamera.transform.localPosition;
            _proCamera.RemoveAllCameraTargets(0);
            _proCamera.AddCameraTarget(_cameraPositionCache);
            facade.FacadeSpawned += OnFacadeSpawned;
            facade.FacadeDied -= OnFacadeDied;
        }

        /// <summary>
        /// On respawn the handlers swap back, and LateTick makes the pawn a camera target again 0.2
        /// s later.
        /// </summary>
        private void OnFacadeSpawned(PawnFacade facade)
        {
            facade.FacadeDied += OnFacadeDied;
            facade.FacadeSpawned -= OnFacadeSpawned;
            _spawnTime = Time.time + 0.2f;
        }

        /// <summary>
        /// A two-touch press starts the pinch-zoom guard, which stays on until the timer after
        /// touch-up clears it.
        /// </summary>
        private void OnTouchDown(InputEventData inputData)
        {
            _touchPanAndZoom.enabled = true;

            if (!_zoomStarted)
            {
                _zoomStarted = _touchPanAndZoom != null && inputData.Count == 2;
            }
        }

        /// <summary>
        /// Releases the followed pawn only for a one-finger drag without zoom that moves more than
        /// MaxDistanceForFocus in squared units from its start. The invalidate flag stops the
        /// following touch-up from picking a new pawn.
        /// </summary>
        private void OnTouchDrag(InputEventData inputData)
        {
            if (!_invalidateCurrentFollowTarget 
                && _touchPanAndZoom.PreviousZoomAmount == 0
                && !_zoomStarted
                && _currentSpectatorFollowTarget != null)
            {
                if ((inputData.Position - inputData.StartPosition).sqrMagnitude > MaxDistanceForFocus)
                {
                    _invalidateCurrentFollowTarget = true;
                    UnlockSpectateModeTarget();
                }
            }
        }

        /// <summary>
        /// When the followed pawn's character entity is removed, the spectate follow is dropped.
        /// Other entity types and other pawns are ignored.
        /// </summary>
        private void OnEntityFacadeRemoved(INetworkedEntity entity)
        {
            if (entity != null)
            {
                if (_currentSpectatorFollowTarget != null && entity is CharacterEntity)
                {
                    PawnFacade spectateFacade = _neonService.GetEntityFacade<PawnFacade>(entity);

                    if (ReferenceEquals(spectateFacade.PlayerRenderer.transform, _currentSpectatorFollowTarget))
                    {
                        UnlockSpectateModeTarget();
                    }
                }
            }
            else
            {
                LogWarning($"CameraController: Entity was null when removing facade.");
            }
        }
        #endregion

        #region DI Events
        /// <summary>
        /// Once the local owner's player exists, spectate touch controls are turned off and not
        /// allowed again: handlers removed, follow released, pan and zoom disabled.
        /// </summary>
        private void OnPlayerCreated(PlayerFacade facade)
        {
            if (facade.IsOwner)
            {
                DisableSpectateModePlayerFollow();
                UnlockSpectateModeTarget();
                _spectateAllowed = false;
                _touchPanAndZoom.AllowPan = false;
                _touchPanAndZoom.AllowZoom = false;
            }
        }
        #endregion

        //touch controls
        private Action<InputEventData> _touchDownHandler;
        /// <summary>
        /// These delegates are assigned in Initialize and used for every subscribe and unsubscribe
        /// of the input events.
        /// </summary>
        private Action<InputEventData> _touchUpHandler;
        private Action<InputEventData> _touchDragHandler;
        /// <summary>
        /// Set when entering Spectate and cleared when the owner's player is created; it decides
        /// whether closing the menus brings touch controls back.
        /// </summary>
        private bool _spectateAllowed;
        /// <summary>
        /// Reads InMenus from the signal, not the parameter. Opening any menu while spectating runs
        /// the Spectate exit steps but leaves the state as Spectate; closing all menus turns pan,
        /// zoom and the touch handlers back on if spectating was allowed.
        /// </summary>
        private void OnInGameMenuChanged(InGameMenuSignalType menuType)
        {
            if (_currentState == CameraState.Spectate)
            {
                if (_inGameMenuSignal.InMenus != InGameMenuSignalType.None)
                {
                    ExitState(CameraState.Spectate);
                }
                else if (_spectateAllowed)
                {
                    _touchPanAndZoom.enabled = true;
                    _touchPanAndZoom.AllowPan = true;
                    _touchPanAndZoom.AllowZoom = true;

                    _inputService.TouchDown += _touchDownHandler;
                    _inputService.TouchUp += _touchUpHandler;
                    _inputService.TouchDrag += _touchDragHandler;
                }
            }
        }
    }
}
