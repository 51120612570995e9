/*
 * Drives the client-side visuals and sound of one pawn: the body renderer and its team material,
 * two weapons, the jetpack, shadow, ragdoll, effect animator, alias label and chat bubble, plus
 * the ammo circle, fuel gauge and spawn indicator when the pawn is the local player. Services and
 * signals arrive through property injection. Awake builds the flag-audio map, and Initialize
 * checks the injected references, loads the attachment data and subscribes the handlers; the
 * InitializePawnView, InitializeLocalPlayerUI and InitializePlayerData calls then instantiate the
 * attached prefabs. After that, gameplay signals (spawn, death, flags, shield, ammo, health, kill
 * streak, bounty) update shared state such as _visible, _isGhosted and _isInvisible and switch
 * effects on or off. Each frame, Tick runs deferred spawns, weapon trails and the ammo-circle
 * pulse, and LateTick pushes the batch colour into the renderer; OnDestroy unsubscribes, destroys
 * the spawned UI and stops looping flag audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorviRio.Core;
using Neon.Core.GameEngine;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Cameras;
using Source.Game.Data;
using Source.Game.Graphics;
using Source.Game.InputDevices;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Settings;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.BountyIndicator;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Gameplay.Player;
using Source.Game.UI.Gameplay.Trajectory;
using Source.Game.UI.Gameplay.XPCoin;
using Source.Game.UI.Menus.Settings;
using Source.Game.VisualEffects.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class PawnView : VisualAsset, IInitialize, ITickable, ILateTickable
    {
        [SerializeField]
        private GameObject _avatar;
        [SerializeField]
        private Transform _uiContainer;
        [SerializeField]
        private Ragdoll _ragdoll;

        [SerializeField]
        private AE_BurstParticles _footstepEffect;

        /// <summary>
        /// Laser raycasts run at most once per 0.05 seconds, and between them the end point is
        /// extrapolated from the last measured length. A weapon trail stays on for at least 0.16
        /// seconds after each shot. A remote ghosted spawn is delayed by MinimumShieldStrength
        /// seconds (0.2), as OnActorSpawned shows.
        /// </summary>
        private const float LaserSightRaycastInterval = 0.05f;
        private const float MinimumTrailEffectDuration = 0.16f;
        private const float MinimumShieldStrength = 0.2f;
        private const int StreakMin = 3;
        /// <summary>
        /// Animator parameter names are hashed once here, so every SetBool, SetFloat and SetTrigger
        /// call on _effectAnimator passes an int instead of a string.
        /// </summary>
        private static readonly int ShieldStrengthParam = Animator.StringToHash("ShieldStrength");
        private static readonly int OnFireParam = Animator.StringToHash("OnFire");
        private static readonly int InvisibleParam = Animator.StringToHash("Invisible");
        private static readonly int HasShieldParam = Animator.StringToHash("HasShield");
        private static readonly int DoubleDamageParam = Animator.StringToHash("DoubleDamage");
        private static readonly int SuperShieldParam = Animator.StringToHash("SuperShield");
        private static readonly int SuperSpeedParam = Animator.StringToHash("SuperSpeed");
        private static readonly int SelfHealParam = Animator.StringToHash("SelfHeal");
        private static readonly int StunnedParam = Animator.StringToHash("Stunned");
        private static readonly int LocalParam = Animator.StringToHash("Local");
        private static readonly int EnemyParam = Animator.StringToHash("Enemy");
        private static readonly int SpawnParam = Animator.StringToHash("Spawn");
        private static readonly int HitParam = Animator.StringToHash("Hit");
        private static readonly int HitOtherParam = Animator.StringToHash("HitOther");
        private static readonly int OverheadBountyParam = Animator.StringToHash("Bounty");
        private static readonly int CollectBountyParam = Animator.StringToHash("CollectBounty");
        /// <summary>
        /// World-space offset above the pawn's transform at which the alias label is placed when
        /// InitializePawnView creates it.
        /// </summary>
        private static readonly Vector3 AliasOffSet = new Vector3(0.0f, 1.7f, 0.0f);

        private IPawnWeapon _primaryWeapon;
        private IPawnWeapon _secondaryWeapon;
        private PawnWeaponChangedSignal _pawnWeaponChangedSignal;
        private ActorSpawnedSignal _actorSpawnedSignal;
        private ActorDiedSignal _actorDiedSignal;
        /// <summary>
        /// Master visibility flag. InitializePlayerData and Show(true) during Spawn set it true,
        /// and death sets it false through Show(false). Weapons, the jetpack, the alias label, the
        /// stun effect, the fuel value and the local HUD elements all check it before showing
        /// anything.
        /// </summary>
        private bool _visible;
        private TextMeshPro _aliasTextInstance;
        private IVisualDataService _visualDataService;
        private AmmoCircle _ammoCircle;
        private FuelGauge _fuelGauge;
        private SpawnIndicator _spawnIndicator;
        private StuckIndicator _stuckIndicator;

        private IPawnBones _playerBones;
        private IActorAnimator _actorAnimator;
        private Vector3 _fuelGaugePosition;
        private CustomColors _customColours;
        private Color _teamOneColor;
        private Color _teamTwoColor;
        private ActorAngleChangedSignal _actorAngleChangedSignal;
        private PawnFlagChangedSignal _pawnFlagChangedSignal;
        private PawnShieldChangedSignal _pawnShieldChangedSignal;
        private PawnAmmoChangedSignal _pawnAmmoChangedSignal;
        private PlayerShotFiredSignal _playerShotFiredSignal;
        private WeaponCooldownChangedSignal _weaponCooldownChangedSignal;
        private ToggleFireTrajectorySignal _toggleFireTrajectorySignal;
        private UpdateFireTrajectorySignal _updateFireTrajectorySignal;
        private PlayerHealthChangedSignal _playerHealthChangedSignal;
        private PawnKillStreakChangedSignal _pawnKillStreakChangedSignal;
        private PlayerDamagedSignal _playerDamagedSignal;
        private BountyCompletedSignal _bountyCompletedSignal;
        private BountyAvailableSignal _bountyAvailableSignal;
        private BountyLostSignal _bountyLostSignal;
        private IInputService _inputService;
        private ClientPhysics _clientPhysics;
        private IInputDevice _inputDevice;
        private GameSettings _gameSettings;
        private ICameraController _sceneCameras;
        private IAudioService _audioService;
        private XPCoinFactory _xpCoinFactory;
        private BountyIndicatorFactory _bountyIndicatorFactory;
        /// <summary>
        /// Chooses which of the two weapons receives the trail, charge and decay sounds and the XP
        /// arrival effect. OnPlayerWeaponChanged sets it together with _equippedWeapon, whose force
        /// values decide between the laser sight and the trajectory preview.
        /// </summary>
        private bool _isPrimaryEquipped;
        private Source.Core.WebServices.Data.Weapon _equippedWeapon;
        /// <summary>
        /// Aim angle in degrees, set by OnPlayerAngleChanged and used for muzzle effects and the
        /// trajectory direction.
        /// </summary>
        private float _angle;
        private bool _isLocalPlayer;
        /// <summary>
        /// Ammo ratio from OnAmmoChanged for whichever weapon reported last. Initialize sets it to
        /// 1, so the trail check in Tick passes before the first update arrives.
        /// </summary>
        private float _ammoRemaining;
        private bool _isOverheated;
        private bool _isFiring;
        private LaserSight _laserSight;
        /// <summary>
        /// _isTouchingDown, _scaleTimer and _currentAmmoCircleScale together hold the ammo-circle
        /// pulse state that the touch handlers reset and Tick advances.
        /// </summary>
        private bool _isTouchingDown;
        private float _scaleTimer;
        private float _currentAmmoCircleScale;
        private bool _isExplosive;
        private Vector2 _killingProjectileOffset;
        private bool _isFriendlyToLocalPlayer;
        private bool _isLocalPlayerSpectating;
        private int _health;
        private float _lastLasersightRaycast;
        private float _laserLength;
        /// <summary>
        /// Counts down in Tick. While it is above zero the trail shows even when the pawn is not
        /// flagged as firing.
        /// </summary>
        private float _trailBurstTimer;
        private JetpackEffect _jetpackEffect;
        private bool _isJetpacking;
        private bool _isGhosted;
        /// <summary>
        /// Accumulates frame time while a gravity weapon is being aimed or fired.
        /// UpdateProjectileTrajectory resets it to 0 whenever the preview is hidden.
        /// </summary>
        private float _shootTime;
        private ActorShadow _actorShadowInstance;
        private bool _isInvisible;
        private bool _isDoubleDamge;
        private bool _isStuck;
        private bool _isTriggerHappy;
        private AudioEvent _localPlayerDeathAudio;
        private AudioEvent _deathAudio;

        private GameObject _killStreakEffectGameObject;
        [Header("Renderers")]
        [SerializeField]
        private Material _teamOneMaterial;
        [SerializeField]
        private Material _teamTwoMaterial;
        [SerializeField]
        private Animator _effectAnimator;
        [SerializeField]
        private ParticleSystem _killStreakEffect;
        [SerializeField]
        private Renderer[] _batchedRenderers;
        /// <summary>
        /// Authored start-lifetime multiplier, captured in Awake. Streak scaling always starts from
        /// this value, so repeated streak updates do not compound.
        /// </summary>
        private float _killStreakBaseLifetime;
        private int _ownerID;
        private int _instanceID;
        private BatchInstanceInfo _batchInfo;

        [Header("Effects/Sounds")]
        [SerializeField]
        private AudioEvent _spawnAudio;
        [SerializeField]
        private AudioEvent _lowDamageAudio;
        [SerializeField]
        private AudioEvent _mediumDamageAudio;
        [SerializeField]
        private AudioEvent _highDamageAudio;
        [SerializeField]
        private AudioEvent _xpAudio;
        [SerializeField]
        private AudioEvent _bountySeekerCollectAudio;
        [SerializeField]
        private AudioEvent _bountyActiveAudio;
        [SerializeField]
        private AudioEvent _bountyActiveVOAudio;
        [SerializeField]
        private AudioEvent _bountyAcquiredAudio;
        [SerializeField]
        private AudioEvent _bountyAcquiredVOAudio;
        [SerializeField]
        private AudioEvent _bountyExpiredAudio;
        [SerializeField]
        private AudioEvent _bountyExpiredVOAudio;
        [SerializeField]
        private AudioEvent _bountyLostAudio;
        [SerializeField]
        private AudioEvent _bountyLostVOAudio;

        [SerializeField]
        private PawnFlagAudio[] _flaggedEffects;
        /// <summary>
        /// Maps a PawnFlag value to its audio entry. Awake builds it from _flaggedEffects, and an
        /// EffectAudioId of -1 means no sound is playing for that flag.
        /// </summary>
        private Dictionary<int, PawnFlagAudio> _flagEffectMap;
        /// <summary>
        /// Player id of the current bounty target, or -1 when none is active. Each view compares it
        /// against its own _ownerID, so every pawn view tracks the same target but only the
        /// matching one shows the overhead effect.
        /// </summary>
        private int _bountyTargetID = -1;

        [SerializeField]
        private AnimatedPointLight _light;
        /// <summary>
        /// Only InitializeLocalPlayerUI creates this list (capacity 5). On remote views it stays
        /// null, so StartPlayerSeekingEffect logs an error instead of starting a routine.
        /// </summary>
        private List<PlayerSeekingEffectRoutine> _playerSeekingEffectRoutines;
        /// <summary>
        /// Scratch vector that seeking routines write each frame. Each routine fills it and assigns
        /// it to its seeker with no yield in between, so concurrent routines never read each
        /// other's values.
        /// </summary>
        private Vector2 _tempVector2;
        /// <summary>
        /// Updated in Tick only while visible. Seekers therefore fly toward the last position the
        /// pawn had before it died or was hidden.
        /// </summary>
        private Vector3 _lastKnownPosition;
        /// <summary>
        /// A value above zero means a spawn is pending. Tick calls Spawn once Time.time passes it
        /// and then clears it to 0.
        /// </summary>
        private float _spawnAtTime;
        private bool _isSuperShieldActive;
        private IResourceService _resourceService;
        private PlayerAttachements _playerAttachementsData;
        private PlayerChatUI _playerChatUI;
        private const string PlayerAttachmentDataLocation = "Data/UI/PlayerAttachments";
        /// <summary>
        /// Created once in Awake and reused by every LateTick, so no block is allocated per frame.
        /// </summary>
        private MaterialPropertyBlock _propertyBlock;
        private UserSettingsData _userSettingsData;

        /// <summary>
        /// Injected dependencies are write-only properties that store into backing fields. They
        /// must all be set before Initialize, which subscribes to them and logs an error for most
        /// of the missing ones instead of throwing.
        /// </summary>
        [Inject]
        public IPawnWeapon PrimaryWeapon
        {
            set => _primaryWeapon = value;
        }

        [Inject]
        public IPawnWeapon SecondaryWeapon
        {
            set => _secondaryWeapon = value;
        }

        [Inject]
        public IPawnBones PlayerBones
        {
            get => _playerBones;
            set => _playerBones = value;
        }

        [Inject]
        public IActorAnimator ActorAnimator
        {
            set => _actorAnimator = value;
        }

        [Inject]
        public LaserSight LaserSight
        {
            set => _laserSight = value;
        }

        [Inject]
        public CustomColors CustomColors
        {
            set => _customColours = value;
        }

        [Inject]
        public ClientPhysics ClientPhysics
        {
            set => _clientPhysics = value;
        }


        /// <summary>
        /// Device queried by the touch handlers for IsFiring. It gates the ammo-circle pulse, so
        /// touches that do not fire leave the circle alone.
        /// </summary>
        [Inject]
        private IInputDevice MobileInputDevice
        {
            set => _inputDevice = value;
        }

        [Inject]
        public GameSettings GameplaySettings
        {
            set => _gameSettings = value;
        }

        [Inject]
        public BatchInstanceInfo BatchInfo
        {
            set => _batchInfo = value;
        }

        [Inject]
        public ICameraController SceneCamera
        {
            set => _sceneCameras = value;
        }

        [Inject]
        public PawnWeaponChangedSignal PawnWeaponChangedSignal
        {
            set => _pawnWeaponChangedSignal = value;
        }

        [Inject]
        public ActorSpawnedSignal ActorSpawnedSignal
        {
            set => _actorSpawnedSignal = value;
        }

        [Inject]
        public ActorDiedSignal ActorDiedSignal
        {
            set => _actorDiedSignal = value;
        }

        [Inject]
        private SpectateRequestGrantedSignal SpectateRequestGrantedSignal { get; set; }

        [Inject]
        public ActorAngleChangedSignal ActorAngleChangedSignal
        {
            set => _actorAngleChangedSignal = value;
        }

        [Inject]
        public PawnFlagChangedSignal PawnFlagChangedSignal
        {
            set => _pawnFlagChangedSignal = value;
        }

        [Inject]
        public PawnShieldChangedSignal PawnShieldChangedSignal
        {
            set => _pawnShieldChangedSignal = value;
        }

        [Inject]
        public PawnAmmoChangedSignal PawnAmmoChangedSignal
        {
            set => _pawnAmmoChangedSignal = value;
        }

        [Inject]
        public ToggleFireTrajectorySignal ToggleFireTrajectorySignal
        {
            set => _toggleFireTrajectorySignal = value;
        }

        [Inject]
        public UpdateFireTrajectorySignal UpdateFireTrajectorySignal
        {
            set => _updateFireTrajectorySignal = value;
        }

        [Inject]
        public PlayerShotFiredSignal PlayerShotFiredSignal
        {
            set => _playerShotFiredSignal = value;
        }

        [Inject]
        public WeaponCooldownChangedSignal WeaponCooldownChangedSignal
        {
            set => _weaponCooldownChangedSignal = value;
        }

        [Inject]
        public PlayerHealthChangedSignal PlayerHealthChangedSignal
        {
            set => _playerHealthChangedSignal = value;
        }

        [Inject]
        public PawnKillStreakChangedSignal PawnKillStreakChangedSignal
        {
            set => _pawnKillStreakChangedSignal = value;
        }

        [Inject]
        public PlayerDamagedSignal PlayerDamagedSignal
        {
            set => _playerDamagedSignal = value;
        }

        [Inject]
        public BountyAvailableSignal BountyAvailableSignal
        {
            set => _bountyAvailableSignal = value;
        }

        [Inject]
        public BountyCompletedSignal BountyCompletedSignal
        {
            set => _bountyCompletedSignal = value;
        }

        [Inject]
        public BountyLostSignal BountyLostSignal
        {
            set => _bountyLostSignal = value;
        }

        [Inject]
        public IVisualDataService VisualDataService
        {
            set => _visualDataService = value;
        }

        [Inject]
        public IInputService InputService
        {
            set => _inputService = value;
        }

        [Inject]
        public IAudioService AudioService
        {
            set => _audioService = value;
        }

        [Inject]
        public IResourceService ResourceService
        {
            set => _resourceService = value;
        }

        [Inject]
        public XPCoinFactory XPCoinFactory
        {
            set => _xpCoinFactory = value;
        }

        [Inject]
        public BountyIndicatorFactory BountyIndicatorFactory
        {
            set => _bountyIndicatorFactory = value;
        }

        [Inject]
        private ShowAliasSignal ShowAliasSignal { get; set; }

        [Inject]
        private UserSettingsData UserSettingsData
        {
            set => _userSettingsData = value;
        }

        public TextMeshPro PlayerAlias => _aliasTextInstance;

        /// <summary>
        /// Returns the zero vector until InitializePlayerData has created the shadow instance.
        /// </summary>
        public Vector2 GroundNormal => _actorShadowInstance != null ? _actorShadowInstance.Normal : default;

        public Renderer[] BatchedRenderers => _batchedRenderers;
        public int BatchedInstanceID
        {
            get => _instanceID;
            set => _instanceID = value;
        }

        public BatchInstanceInfo BatchInstanceInfo
        {
            get => _batchInfo;
            set => _batchInfo = value;
        }

        public Rigidbody RootRigidBody => _ragdoll.RootRigidBody;

        /// <summary>
        /// Warns about a missing avatar and caches the kill-streak particle object and base
        /// lifetime. It then builds _flagEffectMap, resetting each entry's audio id to -1; when two
        /// entries share a flag, the first is kept and the later one only logged.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_avatar == null)
            {
                LogError("Avatar reference not set! GameObject: {0}", name);
            }

            if (_killStreakEffect != null)
            {
                _killStreakEffectGameObject = _killStreakEffect.gameObject;
                _killStreakBaseLifetime = _killStreakEffect.main.startLifetimeMultiplier;
            }

            if (_flaggedEffects != null)
            {
                _flagEffectMap = new Dictionary<int, PawnFlagAudio>();

                for (var i = 0; i < _flaggedEffects.Length; i++)
                {
                    var entry = _flaggedEffects[i];
                    var flag = entry.Flag;
                    entry.EffectAudioId = -1;
                    if (!_flagEffectMap.ContainsKey((int)flag))
                    {
                        _flagEffectMap.Add((int)flag, entry);
                    }
                    else
                    {
                        LogWarning("Flaged effects has a duplicate: {0}", flag);
                    }
                }
            }

            _propertyBlock = new MaterialPropertyBlock();
        }

        /// <summary>
        /// Must run before InitializePawnView, InitializeLocalPlayerUI and InitializePlayerData,
        /// because they instantiate prefabs from _playerAttachementsData, which is loaded at the
        /// end of this method. Each missing reference is logged and execution continues, so a
        /// missing signal just leaves its handler unsubscribed. Team colours are copied from the
        /// injected palette here and reused by SetTeamColor.
        /// </summary>
        public void Initialize()
        {
            _teamOneColor = _customColours.BlueNames;
            _teamTwoColor = _customColours.RedNames;

            if (_primaryWeapon != null)
            {
                _primaryWeapon.UpdateTrailEffect(false);
                _primaryWeapon.WeaponLoaded += OnPrimaryWeaponLoaded;
            }
            else
            {
                LogError("Primary weapon not valid!");
            }

            if (_secondaryWeapon != null)
            {
                _secondaryWeapon.UpdateTrailEffect(false);
                _secondaryWeapon.WeaponLoaded += OnSecondaryWeaponLoaded;
            }
            else
            {
                LogError("Secondary weapon not valid!");
            }

            if (_playerBones == null)
            {
                LogError("Player bones is invalid!");
            }

            if (_inputService != null)
            {
                _inputService.TouchDown += OnTouchDown;
                _inputService.TouchUp += OnTouchUp;
            }
            else
            {
                LogError("Input Service Failed to be injected into the player view.");
            }

            if (_clientPhysics == null)
            {
                LogError("_physics failed to be injected");
            }

            if (_teamOneMaterial == null)
            {
                LogError("Team One Material is not set in the inspector");
            }

            if (_teamTwoMaterial == null)
            {
                LogError("Team Two Material is not set in the inspector");
            }

            if (_pawnWeaponChangedSignal != null)
            {
                _pawnWeaponChangedSignal.Register(OnPlayerWeaponChanged);
            }
            else
            {
                LogError("Player weapon changed signal not valid!");
            }

            if (_actorSpawnedSignal != null)
            {
                _actorSpawnedSignal.Register(OnActorSpawned);
            }
            else
            {
                LogError("Actor spawned signal not injected!");
            }

            if (_actorDiedSignal != null)
            {
                _actorDiedSignal.Register(OnActorDiedSignal);
            }
            else
            {
                LogError("Actor died signal not injected!");
            }

            if (_actorAngleChangedSignal != null)
            {
                _actorAngleChangedSignal.Register(OnPlayerAngleChanged);
            }
            else
            {
                LogError("Player angle changed signal is invalid!");
            }

            if (_pawnFlagChangedSignal != null)
            {
                _pawnFlagChangedSignal.Register(OnPawnFlagChanged);
            }

            if (_pawnShieldChangedSignal != null)
            {
                _pawnShieldChangedSignal.Register(OnPlayerShieldChanged);
            }
            else
            {
                LogError("Player move signal is invalid!");
            }

            if (_pawnAmmoChangedSignal != null)
            {
                _pawnAmmoChangedSignal.Register(OnAmmoChanged);
            }
            else
            {
                LogError("_pawnAmmoChangedSignal is invalid!");
            }

            if (_playerShotFiredSignal != null)
            {
                _playerShotFiredSignal.Register(OnShotFired);
            }
            else
            {
                LogError("_playerShotFiredSignal is invalid!");
            }

            if (_playerHealthChangedSignal != null)
            {
                _playerHealthChangedSignal.Register(OnHealthChanged);
            }
            else
            {
                LogError("_playerHealthChangedSignal is invalid!");
            }

            if (_toggleFireTrajectorySignal == null)
            {
                LogError("ToggleFireTrajectorySiganl failed to be injected");
            }

            if (_updateFireTrajectorySignal == null)
            {
                LogError("UpdateFireTrajectorySignal failed to be injected");
            }

            if (_pawnKillStreakChangedSignal != null)
            {
                _pawnKillStreakChangedSignal.Register(OnKillStreakChanged);
            }
            else
            {
                LogError("_pawnKillStreakChangedSignal not injected!");
            }

            if (_playerDamagedSignal != null)
            {
                _playerDamagedSignal.Register(OnPlayerDamaged);
            }
            else
            {
                LogError("_playerDamagedSignal not injected!");
            }

            if (_weaponCooldownChangedSignal != null)
            {
                _weaponCooldownChangedSignal.Event += OnWeaponCooldownChanged;
            }
            else
            {
                LogError("_startPrimaryWeaponRefillSignal failed to be injected");
            }

            if (_bountyAvailableSignal != null)
            {
                _bountyAvailableSignal.Event += OnBountyAvailable;
            }
            else
            {
                _logger.LogError("_bountyAvailableSignal is null!");
            }

            if (_bountyCompletedSignal != null)
            {
                _bountyCompletedSignal.Event += OnBountyCompleted;
            }
            else
            {
                _logger.LogError("_bountyCompletedSignal is null!");
            }

            if (_bountyLostSignal != null)
            {
                _bountyLostSignal.Event += OnBountyLost;
            }
            else
            {
                _logger.LogError("_bountyLostSignal is null!");
            }

            if (_audioService == null)
            {
                LogError("_audioServiceis null!");
            }

            if (_xpCoinFactory == null)
            {
                LogError("_xpCoinFactory is null!");
            }

            if (_bountyIndicatorFactory == null)
            {
                LogError("_bountyIndicatorFactory is null!");
            }

            if (SpectateRequestGrantedSignal != null)
            {
                SpectateRequestGrantedSignal.Register(OnSpectateRequestGranted);
            }

            if (ShowAliasSignal != null)
            {
                ShowAliasSignal.Event += OnShowAliasNames;
            }

            if (_light == null)
            {
                LogError("_light is null!");
            }
            _ammoRemaining = 1f;

            // The attachment asset is loaded by path here and released with the same path in
            // OnDestroy.
            if (_resourceService != null)
            {
                _playerAttachementsData = _resourceService.GetAsset<PlayerAttachements>(PlayerAttachmentDataLocation);
            }
            else
            {
                _logger.LogError("Resource service is not valid!");
            }
        }

        /// <summary>
        /// A pending deferred spawn takes priority: while _spawnAtTime is set, the on-screen effect
        /// check is skipped. After that, the trail state is pushed to both weapons, the trail burst
        /// timer decays, the local ammo circle pulses, and the last known position is recorded for
        /// seekers.
        /// </summary>
        public void Tick()
        {
            if (_spawnAtTime > 0.0f)
            {
                if (Time.time > _spawnAtTime)
                {
                    _spawnAtTime = 0.0f;
                    Spawn();
                }
            }
            else if (_visible)
            {
                // Effects stay on within a 10% margin outside the viewport in each direction. For
                // example, viewport x = 1.05 still shows them, while x = 1.2 or y = -0.15 hides
                // the jetpack and shadow.
                Vector3 screenBounds = _sceneCameras.Camera.WorldToViewportPoint(Transform.position);
                var shouldDisplayEffects = screenBounds.x > -0.1f && screenBounds.x < 1.1f &&
                                          screenBounds.y > -0.1f && screenBounds.y < 1.1f;


                ShowEffects(shouldDisplayEffects);
            }

            //Start or Stop Trail effect
            if (_visible && _primaryWeapon != null && _secondaryWeapon != null)
            {
                // The trail shows while the pawn is charging or within a shot burst, as long as
                // ammo is not negative and the weapon is not overheated. Only the equipped weapon
                // can show it; the other one is always turned off.
                var shouldDisplayTrail = (_isFiring || _trailBurstTimer > 0.0f) &&
                                         _ammoRemaining >= 0.0f && !_isOverheated;
                if (_isPrimaryEquipped)
                {
                    _primaryWeapon.UpdateTrailEffect(shouldDisplayTrail);
                    _secondaryWeapon.UpdateTrailEffect(false);
                }
                else
                {
                    _primaryWeapon.UpdateTrailEffect(false);
                    _secondaryWeapon.UpdateTrailEffect(shouldDisplayTrail);
                }
            }

            // The timer is decremented after the trail decision, so a burst of 0.16 seconds keeps
            // the trail on for roughly that many frames' worth of time.
            if (_trailBurstTimer > 0.0f)
            {
                _trailBurstTimer -= Time.deltaTime;
            }

            //Trigger GUI Ammo Pulse
            if (_isLocalPlayer && _ammoCircle != null)
            {
                //Trigger GUI/Ammo text feed back when player presses touch
                if (_isTouchingDown)
                {
                    // The pulse grows toward 1.3 with a Lerp factor of _scaleTimer / 0.3. For
                    // example, from 1.0 at timer 0.15 the factor is 0.5, giving 1.15. Once the
                    // timer reaches 0.3 the factor is at least 1 and Mathf.Lerp clamps, so the
                    // scale holds at 1.3 while the touch continues.
                    _currentAmmoCircleScale = Mathf.Lerp(_currentAmmoCircleScale, 1.3f, _scaleTimer / 0.3f);
                    _ammoCircle.SetScale(new Vector3(_currentAmmoCircleScale, _currentAmmoCircleScale, 1.0f));
                    _scaleTimer += Time.deltaTime;
                }
                //Starts reducing the GUI back to original size
                else if (_scaleTimer <= 0.3f && _currentAmmoCircleScale > 1.0f)
                {
                    // After touch up, the handler resets _scaleTimer to 0 and the scale eases back
                    // toward 1.0 over 0.3 seconds using the same factor. Once the timer passes
                    // 0.3, the else branch sets the stored scale to exactly 1.0.
                    _currentAmmoCircleScale = Mathf.Lerp(_currentAmmoCircleScale, 1.0f, _scaleTimer / 0.3f);
                    _ammoCircle.SetScale(new Vector3(_currentAmmoCircleScale, _currentAmmoCircleScale, 1.0f));
                    _scaleTimer += Time.deltaTime;
                }
                else
                {
                    _currentAmmoCircleScale = 1.0f;
                }
            }

            if (_visible)
            {
                _lastKnownPosition = Transform.position;
            }
        }

        /// <summary>
        /// Each frame, the colour from the injected batch info is written into the renderer's
        /// "_Color" property through the reused property block. The renderer keeps its shared team
        /// material while its tint can change per instance.
        /// </summary>
        public void LateTick()
        {
            //Workaround to allow users to change sprite colours.
            _renderer.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetColor("_Color", _batchInfo._color);
            _renderer.SetPropertyBlock(_propertyBlock);
        }

        /// <summary>
        /// Unsubscribes every handler that Initialize and InitializePlayerData attached, destroys
        /// the UI objects this view instantiated, and stops seeking routines and looping flag
        /// sounds. It then nulls references so later signal callbacks cannot reach the destroyed
        /// objects through this view.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_pawnWeaponChangedSignal != null)
            {
                _pawnWeaponChangedSignal.UnRegister(OnPlayerWeaponChanged);
            }

            if (_actorSpawnedSignal != null)
            {
                _actorSpawnedSignal.UnRegister(OnActorSpawned);
            }

            if (_actorDiedSignal != null)
            {
                _actorDiedSignal.UnRegister(OnActorDiedSignal);
            }

            if (_aliasTextInstance != null)
            {
                Destroy(_aliasTextInstance.gameObject);
            }

            if (_actorAngleChangedSignal != null)
            {
                _actorAngleChangedSignal.UnRegister(OnPlayerAngleChanged);
            }

            if (_pawnFlagChangedSignal != null)
            {
                _pawnFlagChangedSignal.UnRegister(OnPawnFlagChanged);
            }

            if (_pawnShieldChangedSignal != null)
            {
                _pawnShieldChangedSignal.UnRegister(OnPlayerShieldChanged);
            }

            if (_weaponCooldownChangedSignal != null)
            {
                _weaponCooldownChangedSignal.Event -= OnWeaponCooldownChanged;
            }

            if (_pawnKillStreakChangedSignal != null)
            {
                _pawnKillStreakChangedSignal.Event -= OnKillStreakChanged;
            }

            if (_playerDamagedSignal != null)
            {
                _playerDamagedSignal.Event -= OnPlayerDamaged;
            }

            if (_bountyAvailableSignal != null)
            {
                _bountyAvailableSignal.Event -= OnBountyAvailable;
            }

            if (_bountyCompletedSignal != null)
            {
                _bountyCompletedSignal.Event -= OnBountyCompleted;
            }

            if (_bountyLostSignal != null)
            {
                _bountyLostSignal.Event -= OnBountyLost;
            }

            if (_ammoCircle != null)
            {
                Destroy(_ammoCircle.gameObject);
            }

            if (_fuelGauge != null)
            {
                Destroy(_fuelGauge.gameObject);
            }

            if (_spawnIndicator != null)
            {
                Destroy(_spawnIndicator.gameObject);
            }

            if (_inputService != null)
            {
                _inputService.TouchDown -= OnTouchDown;
                _inputService.TouchUp -= OnTouchUp;
            }

            if (_ragdoll != null)
            {
                _ragdoll.RagdollDespawnBegin -= OnRagdollDespawnBegin;
            }

            if (_actorShadowInstance != null)
            {
                Destroy(_actorShadowInstance);
            }

            // Returns immediately for remote views, whose routine list was never created.
            StopPlayerSeekingEffects();

            if (_primaryWeapon != null)
            {
                _primaryWeapon.WeaponLoaded -= OnPrimaryWeaponLoaded;
                _primaryWeapon = null;
            }

            if (_secondaryWeapon != null)
            {
                _secondaryWeapon.WeaponLoaded -= OnSecondaryWeaponLoaded;
                _secondaryWeapon = null;
            }

            if (_playerAttachementsData != null)
            {
                _resourceService.ReleaseAsset(PlayerAttachmentDataLocation, _playerAttachementsData);
            }

            if (SpectateRequestGrantedSignal != null)
            {
                SpectateRequestGrantedSignal.UnRegister(OnSpectateRequestGranted);
            }

            if (ShowAliasSignal != null)
            {
                ShowAliasSignal.Event -= OnShowAliasNames;
            }

            // Any flag sound still recorded with a real id is stopped, so looping buff audio does
            // not outlive the pawn.
            if (_flaggedEffects != null && _flaggedEffects.Length > 0)
            {
                for (int i = 0, n = _flaggedEffects.Length; i < n; i++)
                {
                    var item = _flaggedEffects[i];
                    if (item.EffectAudioId != -1)
                    {
                        _audioService.Stop(item.EffectAudioId);
                    }
                }
            }
            SpectateRequestGrantedSignal = null;
            _pawnWeaponChangedSignal = null;
            _actorDiedSignal = null;
            _actorSpawnedSignal = null;
            _aliasTextInstance = null;
            _actorAngleChangedSignal = null;
            _pawnFlagChangedSignal = null;
            _pawnShieldChangedSignal = null;
            _ammoCircle = null;
            _fuelGauge = null;
            _spawnIndicator = null;
            _weaponCooldownChangedSignal = null;
            _toggleFireTrajectorySignal = null;
            _updateFireTrajectorySignal = null;
            _ragdoll = null;
            _actorShadowInstance = null;
            _audioService = null;
            _stuckIndicator = null;
            _xpCoinFactory = null;
            _resourceService = null;
        }

        /// <summary>
        /// Needs Initialize to have loaded the attachment data. It creates the alias label and the
        /// chat bubble, sets the label text, records the owner id and applies team colours.
        /// visualID is not read here; InitializePlayerData looks up the avatar visuals.
        /// </summary>
        public void InitializePawnView(int visualID, string ownerName, GameTeam team, GameTeam localPlayerTeam, bool isLocalPlayerSpectating, Transform ownerTransform, int ownerID)
        {
            _aliasTextInstance = Instantiate(_playerAttachementsData.AliasNamePrfab);
            _playerChatUI = Instantiate(_playerAttachementsData.ChatMessagePrefab, _uiContainer);

            var aliasTransform = _aliasTextInstance.transform;
            // The label is parented to the owner's transform rather than to this view's container,
            // so OnDestroy destroys it explicitly.
            aliasTransform.SetParent(ownerTransform);

            aliasTransform.position = _transform.position + AliasOffSet;
            _aliasTextInstance.text = ownerName;
            this._ownerID = ownerID;
            SetTeamColor(team, localPlayerTeam, isLocalPlayerSpectating);
        }

        /// <summary>
        /// The label is shown only when the pawn is visible, not stuck, not hidden by invisibility,
        /// and the player-names setting is on. Invisibility hides it only for enemies while the
        /// local player is not spectating; for example, an invisible teammate keeps the name, and
        /// so does any pawn seen from spectate.
        /// </summary>
        private void RefreshAliasVisibility()
        {
            if (_aliasTextInstance != null && _userSettingsData != null)
            {
                var isInvisibile = !_isFriendlyToLocalPlayer
                                  && !_isLocalPlayerSpectating
                                  && _isInvisible;

                _aliasTextInstance.enabled = _visible
                                                && !_isStuck
                                                && !isInvisibile
                                                && _userSettingsData.GameplaySettingsData.PlayerNames;
            }
        }

        /// <summary>
        /// Marks this view as the local player's and creates the ammo circle, fuel gauge and spawn
        /// indicator inside the UI container. It should run before InitializePlayerData, which
        /// passes the local flag to the footstep effect.
        /// </summary>
        public void InitializeLocalPlayerUI()
        {
            _isLocalPlayer = true;

            _ammoCircle = Instantiate(_playerAttachementsData.AmmoCirclePrefab, _uiContainer);
            _fuelGauge = Instantiate(_playerAttachementsData.FuelGaugePrefab, _uiContainer);
            _spawnIndicator = Instantiate(_playerAttachementsData.SpawnIndicatorPrefab, _uiContainer);

            _fuelGauge.gameObject.SetActive(_visible && !_isGhosted);
            _ammoCircle.gameObject.SetActive(_visible && !_isGhosted);
            // The local player always renders with the team-one material. The animator's Local
            // flag is set and the animator is then disabled until InitializePlayerData or Show
            // turns it back on.
            _renderer.sharedMaterial = _teamOneMaterial;

            _effectAnimator.SetBool(LocalParam, true);
            _effectAnimator.enabled = false;
            _playerSeekingEffectRoutines = new List<PlayerSeekingEffectRoutine>(5);
        }

        /// <summary>
        /// Reads the death sounds from the avatar data for visualID, creates the shadow once, and
        /// initialises footsteps with the current local flag. It also creates the stuck indicator,
        /// becomes visible, hides the chat bubble, and hands the renderer and the jetpack effect
        /// existing at that moment to the ragdoll.
        /// </summary>
        public void InitializePlayerData(int visualID, int ownerID)
        {
            var visuals = _visualDataService.GetAvatar(visualID);
            _localPlayerDeathAudio = visuals.LocalPlayerDeathAudio;
            _deathAudio = visuals.DeathAudio;

            if (_actorShadowInstance == null)
            {
                _actorShadowInstance = Instantiate(_playerAttachementsData.ActorShadowPrefab);
                _actorShadowInstance.Parent(_transform);
                _actorShadowInstance.Display(true);
            }

            if (_footstepEffect != null)
            {
                _footstepEffect.Initialize(_audioService, _isLocalPlayer);
            }

            _stuckIndicator = Instantiate(_playerAttachementsData.StuckIndicatorPrefab, _uiContainer);
            _stuckIndicator.Show(false);

            this._ownerID = ownerID;
            _renderer.enabled = true;
            _visible = true;
            _effectAnimator.enabled = _visible;
            if (_playerChatUI != null)
            {
                _playerChatUI.gameObject.SetActive(false);
            }
            if (_ragdoll != null)
            {
                // The renderer is cast to SkinnedMeshRenderer, so the array holds null when the
                // renderer is of another kind. The despawn handler disables the effect animator
                // when the ragdoll begins to despawn.
                _ragdoll.InitializeRagdoll(new[] { _renderer as SkinnedMeshRenderer }, _jetpackEffect);
                _ragdoll.RagdollDespawnBegin += OnRagdollDespawnBegin;
            }
        }

        /// <summary>
        /// The weapon loads only when ConfigureWeapon returns true. Its visibility is applied later
        /// in OnPrimaryWeaponLoaded, once loading completes.
        /// </summary>
        public void CreatePrimaryWeapon(Source.Core.WebServices.Data.Weapon weapon, WeaponVisualData weaponVisualData)
        {
            if (_primaryWeapon.ConfigureWeapon(weapon, weaponVisualData))
            {
                _primaryWeapon.LoadWeapon();
            }
        }

        /// <summary>
        /// Called when the weapon finishes loading. It shows the weapon only if the pawn is visible
        /// and not ghosted at that moment.
        /// </summary>
        private void OnPrimaryWeaponLoaded(IPawnWeapon weapon)
        {
            _primaryWeapon.ShowWeapon(_visible && !_isGhosted);
        }

        public void CreateSecondaryWeapon(Source.Core.WebServices.Data.Weapon weapon, WeaponVisualData weaponVisualData)
        {
            if (_secondaryWeapon.ConfigureWeapon(weapon, weaponVisualData))
            {
                _secondaryWeapon.LoadWeapon();
            }
        }

        private void OnSecondaryWeaponLoaded(IPawnWeapon weapon)
        {
            _secondaryWeapon.ShowWeapon(_visible && !_isGhosted);
        }

        /// <summary>
        /// Plays the charge sound on the equipped weapon only while the pawn is visible.
        /// </summary>
        private void ChargeWeapon()
        {
            var weapon = _isPrimaryEquipped ? _primaryWeapon : _secondaryWeapon;
            if (weapon != null && _visible)
            {
                weapon.PlayChargeSoundEffect(_isLocalPlayer);
            }
        }

        private void UnChargeWeapon()
        {
            // I've seen cases where the weapon gets switched and we dont properly stop sounds from the incorrect chargeSource
            // This is a quick fix for now
            if(_primaryWeapon != null)
            {
                _primaryWeapon.CancelChargeSoundEffect();
            }

            if(_secondaryWeapon != null)
            {
                _secondaryWeapon.CancelChargeSoundEffect();
            }
            var weapon = _isPrimaryEquipped ? _primaryWeapon : _secondaryWeapon;
            if (weapon != null && _visible)
            {
                weapon.PlayDecaySoundEffect(_isLocalPlayer);
            }
        }

        public void DisableSecondary()
        {
            _secondaryWeapon.ShowWeapon(false);
        }

        /// <summary>
        /// Sets _visible and applies it to both weapons, the local HUD, the laser sight, the effect
        /// animator, the jetpack and the shadow. The body renderer is enabled based on the ghost
        /// flag alone. For the local player the fuel gauge is always hidden here, while the ammo
        /// circle follows visibility and the ghost flag.
        /// </summary>
        internal void Show(bool show)
        {
            _visible = show;
            if (_renderer != null)
            {
                _renderer.enabled = !_isGhosted;
            }
            _primaryWeapon.ShowWeapon(_visible && !_isGhosted);
            _secondaryWeapon.ShowWeapon(_visible && !_isGhosted);

            if (_isLocalPlayer)
            {
                _fuelGauge.gameObject.SetActive(false);
                _ammoCircle.gameObject.SetActive(_visible && !_isGhosted);
            }

            if (!_visible && _laserSight != null)
            {
                _laserSight.ToggleLaserSight(false);
            }
            _effectAnimator.enabled = _visible;

            ShowEffects(_visible);
        }

        /// <summary>
        /// Only ever hides the jetpack; showing it again is left to UpdateFuel and the Jetpacking
        /// flag handler. The shadow follows the argument in both directions.
        /// </summary>
        private void ShowEffects(bool visible)
        {
            if (!visible && _jetpackEffect != null)
            {
                _jetpackEffect.Display(false, _isLocalPlayer);
            }

            if (_actorShadowInstance != null)
            {
                _actorShadowInstance.Display(visible);
            }
        }

        /// <summary>
        /// Writes valueToEncode into the x component of the second UV channel for every vertex,
        /// keeping any existing y. If the mesh has no uv2 yet, y becomes 0. The edit goes into the
        /// renderer's cached private mesh copy, so the original shared asset is not modified.
        /// </summary>
        private void EncodeTeamColorIntoMeshData(int valueToEncode)
        {
            var myRenderer = _renderer as SkinnedMeshRenderer;

            if (myRenderer != null)
            {
                Mesh mesh = GetOwnMesh(myRenderer);
                var newUV = new Vector2[mesh.vertexCount];
                var uv = mesh.uv2;

                for (var i = 0; i < newUV.Length; i++)
                {
                    if (uv.Length > 0)
                    {
                        newUV[i].y = uv[i].y;
                    }
                    newUV[i].x = valueToEncode;
                }

                mesh.uv2 = newUV;
                myRenderer.sharedMesh = mesh;
            }
        }

        /// <summary>
        /// Stores the id, then writes it into the y component of uv2 for every vertex, keeping the
        /// existing x (or 0 when uv2 is empty). It mirrors EncodeTeamColorIntoMeshData, so the two
        /// values share one channel without overwriting each other.
        /// </summary>
        public void EncodeInstanceID(int value)
        {
            _instanceID = value;
            var myRenderer = _renderer as SkinnedMeshRenderer;

            if (myRenderer != null)
            {
                Mesh mesh = GetOwnMesh(myRenderer);
                var newUV = new Vector2[mesh.vertexCount];
                var uv = mesh.uv2;

                for (var i = 0; i < newUV.Length; i++)
                {
                    if (uv.Length > 0)
                    {
                        newUV[i].x = uv[i].x;
                    }
                    newUV[i].y = value;
                }

                mesh.uv2 = newUV;
                myRenderer.sharedMesh = mesh;
            }
        }

        // The renderer's own copy of its mesh, made once and kept in OptimizerService's cache, which destroys it
        private static Mesh GetOwnMesh(SkinnedMeshRenderer myRenderer)
        {
            // The lookup uses the id of the renderer's current shared mesh. On the first call that
            // is the asset, which is not in the cache, so a copy is made and stored under the
            // copy's id; the caller then assigns the copy as sharedMesh. On the next call the
            // shared mesh id is the copy's, so the cache returns the same copy.
            var cache = OptimizerService.MeshCache;
            var myRendererId = myRenderer.sharedMesh.GetInstanceID();

            if (cache.ContainsKey(myRendererId))
            {
                return cache[myRendererId];
            }

            Mesh mesh = Instantiate(myRenderer.sharedMesh);
            cache.Add(mesh.GetInstanceID(), mesh);
            return mesh;
        }

        /// <summary>
        /// Hands the final position to the ragdoll and hides the jetpack flame that
        /// OnActorDiedSignal turned on for a jetpack death.
        /// </summary>
        public void EndJetpackDeath(Vector3 position)
        {
            _ragdoll.EndJetpackDeath(position);
            _jetpackEffect.Display(false, _isLocalPlayer);
        }

        /// <summary>
        /// Teams are compared as bit flags: a shared bit makes the pawn friendly. For example, team
        /// 0b01 against local 0b01 is friendly, while 0b01 against 0b10 is not. Friendly pawns use
        /// the team-one colour and material, the rest use team two, and alias visibility is
        /// refreshed because it depends on friendliness and spectate state.
        /// </summary>
        public void SetTeamColor(GameTeam team, GameTeam localPlayerTeam, bool isLocalPlayerSpectating)
        {
            _isFriendlyToLocalPlayer = (team & localPlayerTeam) != 0;
            _isLocalPlayerSpectating = isLocalPlayerSpectating;

            if (_aliasTextInstance != null)
            {
                _aliasTextInstance.color = _isFriendlyToLocalPlayer ? _teamOneColor : _teamTwoColor;
            }

            // These calls change the material assets themselves, so every renderer sharing them
            // receives the same team colour.
            _teamOneMaterial.SetColor("_TeamColor", _teamOneColor);
            _teamTwoMaterial.SetColor("_TeamColor", _teamTwoColor);
            _renderer.sharedMaterial = _isFriendlyToLocalPlayer ? _teamOneMaterial : _teamTwoMaterial;
            RefreshAliasVisibility();
        }

        /// <summary>
        /// A fill below 1 draws the circle in the overheat colour; a full fill uses the normal
        /// colour.
        /// </summary>
        private void SetAmmoCircleFill(float fill)
        {
            _ammoCircle.SetFillColor(fill < 1 ? _customColours.AmmoCircleOverheat : _customColours.AmmoCircleFill);
            _ammoCircle.SetAmmo(fill);
        }

        /// <summary>
        /// Cancels any charge sound first so it does not overlap the shot, then plays the muzzle,
        /// fire sound and lightning effects at the current aim angle on the chosen weapon.
        /// </summary>
        public void FireMuzzleFlash(bool isLocalPlayer, bool isPrimaryWeapon)
        {
            var weapon = isPrimaryWeapon ? _primaryWeapon : _secondaryWeapon;

            if (weapon != null)
            {
                weapon.CancelChargeSoundEffect();
                weapon.DisplayMuzzleEffect(_angle, isLocalPlayer);
                weapon.PlayFireSoundEffect(isLocalPlayer);
                weapon.DisplayLightningEffect(_angle);
            }
        }

        /// <summary>
        /// The laser is shown only while aiming or firing with an equipped weapon that has zero
        /// base force and zero gravity. Every other case, including missing physics, turns it off.
        /// </summary>
        public void UpdateLaserSight(bool isAiming, bool isFiring, float ammoPercent, Vector2 laserStart, float angle)
        {
            if (_laserSight != null && _clientPhysics != null)
            {
                if (isAiming || isFiring)
                {
                    Vector2 laserEnd;

                    var staticWeapon = _equippedWeapon != null && _equippedWeapon.ForceBase == 0 && _equippedWeapon.ForceGravity == 0;
                    if (staticWeapon && _equippedWeapon != null)
                    {
                        // Raycasts up to 30 units at most once per LaserSightRaycastInterval and
                        // stores the measured length. The frames in between reuse that length
                        // along the new angle.
                        if (Time.time > _lastLasersightRaycast + LaserSightRaycastInterval)
                        {
                            _lastLasersightRaycast = Time.time;
                            _clientPhysics.Raycast(laserStart, angle, out laserEnd, 30f);
                            _laserLength = (laserStart - laserEnd).magnitude;
                        }
                        else
                        {
                            // The angle is in degrees. For example, a start of (0,0), an angle of
                            // 90 and a stored length of 10 give an end point of about (0,10).
                            laserEnd.x = (float)(laserStart.x + Math.Cos(angle * Mathf.Deg2Rad) * _laserLength);
                            laserEnd.y = (float)(laserStart.y + Math.Sin(angle * Mathf.Deg2Rad) * _laserLength);
                        }

                        _laserSight.ToggleLaserSight(true);
                        _laserSight.UpdateLaserSight(laserStart, laserEnd, ammoPercent);
                    }
                    else
                    {
                        _laserSight.ToggleLaserSight(false);
                    }
                }
                else
                {
                    _laserSight.ToggleLaserSight(false);
                }
            }
            else if (_laserSight != null)
            {
                _laserSight.ToggleLaserSight(false);
            }
        }

        /// <summary>
        /// Shows a predicted arc only for weapons with positive gravity. Any missing weapon or
        /// signal returns without touching the preview, and weapons without gravity hide it.
        /// </summary>
        public void UpdateProjectileTrajectory(bool isAiming, bool isFiring, float ammoPercent, Vector2 projectileStart)
        {
            if (_equippedWeapon == null || _toggleFireTrajectorySignal == null || _updateFireTrajectorySignal == null)
                return;

            if (_equippedWeapon.ForceGravity > 0)
            {
                // Because && binds tighter than ||, aiming alone shows the arc, while firing
                // without aiming also needs no overheat and a non-zero base force.
                if (isAiming || isFiring && !_isOverheated && _equippedWeapon.ForceBase != 0 && _equippedWeapon.ForceGravity > 0)
                {
                    _shootTime += Time.deltaTime;
                    var forcePercent = 1f;
                    if (_equippedWeapon.ForceBase != 0)
                    {
                        // Force grows with hold time. For example, a 1-second release with 0.3
                        // seconds held gives 0.3, and under trigger happy that becomes 0.3 / 0.6 =
                        // 0.5. The ratio is not clamped here.
                        forcePercent = _shootTime / _equippedWeapon.ShootRelease.ToSeconds();
                        if (_isTriggerHappy)
                        {
                            forcePercent /= 0.6f;
                        }
                    }

                    // The stored angle is first converted to a Y-up angle by MathUtility before
                    // the direction vector is built. Gravity is passed negated in the
                    // FireTrajectory below.
                    var projectileAngle = MathUtility.ConvertNeonToYUpAngle(_angle) * Mathf.Deg2Rad;
                    var projectileDirection = new Vector2(Mathf.Cos(projectileAngle), Mathf.Sin(projectileAngle));

                    _toggleFireTrajectorySignal.Fire(true);
                    _updateFireTrajectorySignal.Fire(new FireTrajectory(
                                                     forcePercent,
                                                     _equippedWeapon.ForceBase,
                                                     _equippedWeapon.Force,
                                                     _equippedWeapon.ForceAccleration,
                                                     projectileStart,
                                                     projectileDirection,
                                                     ammoPercent,
                                                     -_equippedWeapon.ForceGravity));
                }
                else
                {
                    _toggleFireTrajectorySignal.Fire(false);
                    _shootTime = 0;
                }
            }
            else
            {
                _toggleFireTrajectorySignal.Fire(false);
            }
        }

        /// <summary>
        /// While hidden, the fuel is treated as 100. The gauge then reads full and the jetpack
        /// check sees fuel, although it still needs _visible to display.
        /// </summary>
        internal void UpdateFuel(float fuel)
        {
            var validFuel = _visible ? fuel : 100f;

            if (_isLocalPlayer)
            {
                _fuelGauge.SetFuel(validFuel);
            }

            if (_jetpackEffect != null)
            {
                _jetpackEffect.Display(!_isGhosted && (_isJetpacking && _visible) && validFuel > 0.0f, _isLocalPlayer);
            }
        }

        /// <summary>
        /// The effect is parented under the backpack bone and cleared. PlayDodgeEffect,
        /// EndJetpackDeath and the Jetpacking flag handler dereference it, so this must run before
        /// them.
        /// </summary>
        public void CreateJetPackEffect()
        {
            _jetpackEffect = Instantiate(_playerAttachementsData.JetPackEffectPrefab, _playerBones.Backpack);
            _jetpackEffect.ClearJetPack();
            _isJetpacking = false;
        }

        public void PlayDodgeEffect()
        {
            _jetpackEffect.PlayDodgeEffect(_isLocalPlayer);
        }

        /// <summary>
        /// Spawns a pooled coin and flies it from the victim's position to this pawn. It only runs
        /// on the local view, because only that view has a routine list.
        /// </summary>
        public void PlayXPEffect(Vector2 victimPosition)
        {
            if (_xpCoinFactory != null)
            {
                var seeker = _xpCoinFactory.Spawn();
                StartPlayerSeekingEffect(victimPosition, seeker);
            }
            else
            {
                _logger.LogError("_xpCoinFactory is null!");
            }
        }

        private void PlayBountyKillEffect(Vector2 victimPosition)
        {
            if (_bountyIndicatorFactory != null)
            {
                var seeker = _bountyIndicatorFactory.Spawn();
                StartPlayerSeekingEffect(victimPosition, seeker);
            }
            else
            {
                _logger.LogError($"{nameof(_bountyIndicatorFactory)} is null!");
            }
        }

        /// <summary>
        /// Records each started coroutine with its seeker, so StopPlayerSeekingEffects can stop and
        /// release the ones still in flight.
        /// </summary>
        private void StartPlayerSeekingEffect(Vector2 victimPosition, PlayerSeeker playerSeeker)
        {
            if (_playerSeekingEffectRoutines != null)
            {
                var routine = SBMStartCoroutine(PlayerSeekingEffectRoutine(playerSeeker, victimPosition));
                _playerSeekingEffectRoutines.Add(new PlayerSeekingEffectRoutine
                {
                    PlayerSeeker = playerSeeker,
                    Routine = routine
                });
            }
            else
            {
                _logger.LogError($"{nameof(_playerSeekingEffectRoutines)} is null!");
            }
        }

        /// <summary>
        /// Any positive ratio counts as having a shield. At 0 the super-shield animation and its
        /// looping audio are turned off. Otherwise the super-shield bool is restored from
        /// _isSuperShieldActive, so it reappears when a shield returns while the flag is still set.
        /// </summary>
        private void SetShieldEffect(float ratio)
        {
            var hasShield = ratio > 0.0f;
            _effectAnimator.SetBool(HasShieldParam, hasShield);
            _effectAnimator.SetFloat(ShieldStrengthParam, ratio);
            if (!hasShield)
            {
                TurnOffEffectAudio(PawnFlag.IsSuperShield);
                _effectAnimator.SetBool(SuperShieldParam, false);
            }
            else
            {
                _effectAnimator.SetBool(SuperShieldParam, _isSuperShieldActive);
            }
        }

        /// <summary>
        /// Stops the flag's sound only when the map holds a live audio id.
        /// </summary>
        private void TurnOffEffectAudio(PawnFlag flag)
        {
            PawnFlagAudio item;
            if (_flagEffectMap.TryGetValue((int)flag, out item))
            {
                if (item.EffectAudioId != -1)
                {
                    _audioService.Stop(item.EffectAudioId);
                    item.EffectAudioId = -1;
                }
            }
        }

        private void SetOnFireEffect(bool active)
        {
            _effectAnimator.SetBool(OnFireParam, active);
        }

        private void SetStunEffect(bool active)
        {
            _effectAnimator.SetBool(StunnedParam, active && _visible);
        }

        /// <summary>
        /// Double damage turns on the shared point light with an orange end colour and hides it
        /// when the flag ends.
        /// </summary>
        private void SetDoubleDamageEffect(bool active)
        {
            _effectAnimator.SetBool(DoubleDamageParam, active);
            SetDoubleDamageWeapon(active);

            if (_light != null)
            {
                if (active)
                {
                    _light.Enable = true;
                    _light.EndColor = new Color(1.0f, 0.5f, 0.0f, 1.0f);
                    _light.ShowLight(false);
                }
                else
                {
                    _light.HideLight();
                }
            }
        }

        private void SetDoubleDamageWeapon(bool active)
        {
            if (_primaryWeapon != null)
            {
                _primaryWeapon.SetDoubleDamageEffect(active);
            }

            if (_secondaryWeapon != null)
            {
                _secondaryWeapon.SetDoubleDamageEffect(active);
            }
        }

        private void SetSelfHealEffect(bool active)
        {
            _effectAnimator.SetBool(SelfHealParam, active);
        }

        private void SetTriggerHappyEffect(bool active)
        {
            if (_primaryWeapon != null)
            {
                _primaryWeapon.SetTriggerHappyEffect(active);
            }

            if (_secondaryWeapon != null)
            {
                _secondaryWeapon.SetTriggerHappyEffect(active);
            }
        }

        private void SetSuperShieldEffect(bool active)
        {
            _isSuperShieldActive = active;
            _effectAnimator.SetBool(SuperShieldParam, active);
        }

        private void SetSuperSpeedEffect(bool active)
        {
            _effectAnimator.SetBool(SuperSpeedParam, active);
        }

        /// <summary>
        /// Applies translucency to the jetpack and an invisibility tint to both weapons, then
        /// refreshes the alias label. Switching invisibility off resets the tint to white.
        /// </summary>
        private void SetInvisibilityEffect(bool active)
        {
            _effectAnimator.SetBool(InvisibleParam, active);

            if (_jetpackEffect != null)
            {
                _jetpackEffect.SetTranslucent(active);
            }

            _primaryWeapon.IsInvisible = active;
            _secondaryWeapon.IsInvisible = active;

            if (active)
            {
                _primaryWeapon.SetTint(_customColours.InvisibilityTint);
                _secondaryWeapon.SetTint(_customColours.InvisibilityTint);

                // For remote pawns, visible double-damage and trigger-happy weapon effects are
                // switched off while invisible. When the pawn becomes visible again they are
                // restored if their flags are still set, because the flag handler records both
                // flags regardless.
                if(!_isLocalPlayer)
                {
                    if (_isDoubleDamge)
                    {
                        SetDoubleDamageWeapon(false);
                    }
                    if (_isTriggerHappy)
                    {
                       SetTriggerHappyEffect(false);
                    }
                }
            }
            else
            {
                _primaryWeapon.SetTint(Color.white);
                _secondaryWeapon.SetTint(Color.white);

                if(!_isLocalPlayer)
                {
                    if (_isDoubleDamge)
                    {
                        SetDoubleDamageWeapon(true);
                    }
                    if (_isTriggerHappy)
                    {
                       SetTriggerHappyEffect(true);
                    }
                }
            }
            RefreshAliasVisibility();
        }


        //Called when the player is stuck or unstuck
        public void SetStuckEffect(bool enabled)
        {
            // Acts only on an actual change, and only after InitializePlayerData has created the
            // indicator. Being stuck hides the alias label and, for the local player, the ammo
            // circle and fuel gauge.
            if (_isStuck != enabled && _stuckIndicator != null)
            {
                _stuckIndicator.Show(enabled);
                _isStuck = enabled;
                RefreshAliasVisibility();
                var displayElement = _visible && !_isStuck;
                if (_isLocalPlayer)
                {
                    if (_ammoCircle != null)
                    {
                        _ammoCircle.gameObject.SetActive(displayElement);
                    }

                    if (_fuelGauge != null)
                    {
                        _fuelGauge.gameObject.SetActive(displayElement);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same light as double damage, so the most recent call sets its colour, and
        /// switching either one off hides the light.
        /// </summary>
        private void SetCarryingBombEffect(bool active)
        {
            if (_light != null)
            {
                if (active)
                {
                    _light.Enable = true;
                    _light.EndColor = Color.magenta;
                    _light.ShowLight(false);
                }
                else
                {
                    _light.HideLight();
                }
            }
        }

        private void SetOverheadBountyEffect(bool active)
        {
            _effectAnimator.SetBool(OverheadBountyParam, active);
        }

        private void PlayCollectBountyEffect()
        {
            _effectAnimator.SetTrigger(CollectBountyParam);
        }

        /// <summary>
        /// The Enemy bool is set before the Spawn trigger, so the animator can pick a hostile or
        /// friendly spawn look.
        /// </summary>
        private void PlaySpawnEffect()
        {
            _effectAnimator.SetBool(EnemyParam, !_isLocalPlayer && !_isFriendlyToLocalPlayer);
            _effectAnimator.SetTrigger(SpawnParam);

            if (_spawnAudio != null)
            {
                _audioService.Play(_spawnAudio, _transform, _isLocalPlayer);
            }
        }

        /// <summary>
        /// Any message makes the chat bubble visible. It stays visible until
        /// ToggleTypingEffect(false) or a death clears it.
        /// </summary>
        public void SetChatMessage(string message)
        {
            if (_playerChatUI != null)
            {
                _playerChatUI.gameObject.SetActive(true);
                _playerChatUI.SetText(message);
            }
        }

        public void ToggleTypingEffect(bool enabled)
        {
            if (_playerChatUI != null)
            {
                _playerChatUI.gameObject.SetActive(enabled);
                _playerChatUI.SetTypingEffect(enabled);
            }
        }

        /// <summary>
        /// Stores the killing projectile's offset and, when the weapon is known, whether it
        /// explodes, for the ragdoll to use in OnActorDiedSignal. It plays the local or remote
        /// death sound right away; Spawn resets both values.
        /// </summary>
        public void SetKilledInfo(KillInfo info)
        {
            _killingProjectileOffset = info.Offset;
            if (info.Weapon != null)
            {
                _isExplosive = info.Weapon.IsExploding;
            }

            if (_audioService != null)
            {
                if (_isLocalPlayer)
                {
                    if (_localPlayerDeathAudio != null)
                    {
                        _audioService.Play(_localPlayerDeathAudio, _transform.position);
                    }
                }
                else if (_deathAudio != null)
                {
                    _audioService.Play(_deathAudio, _transform.position);
                }
            }
        }

        /// <summary>
        /// Moves a pooled seeker from the victim's position to this pawn. It waits for the seeker's
        /// delay, flies over a distance-based duration, plays the arrival effect, holds the hidden
        /// seeker for one second so the trail fades, then removes its list entry and releases it.
        /// </summary>
        private IEnumerator PlayerSeekingEffectRoutine(PlayerSeeker playerSeeker, Vector2 origin)
        {
            if (playerSeeker == null)
            {
                yield break;
            }

            var distance = Vector2.Distance(_lastKnownPosition, origin);
            playerSeeker.Transform.position = origin;

            const float minDistance = 5.0f;
            const float maxDistance = 20.0f;
            // Flight time scales with distance between 5 and 20 units. For example, 12.5 units
            // gives InverseLerp 0.5 and a time of 1.125 seconds, while anything under 5 takes 0.75
            // seconds.
            var distanceNormalizedToRange = Mathf.Clamp01(Mathf.InverseLerp(minDistance, maxDistance, distance));

            const float minTimeToPlay = 0.75f; // The min time it would take to an XP coin to reach the player if a player was right next to it
            const float maxTimeToPlay = 1.50f; // The max time it would take to an XP coin to reach the player if a player was at a really far away

            // Xp Coins take longer to fly across the screen if the player is farther away
            var timeToPlay = Mathf.Lerp(minTimeToPlay, maxTimeToPlay, distanceNormalizedToRange);

            // Frame yields are used instead of a timed wait, so the routine re-checks Time.time
            // every frame until the delay passes.
            var startTime = Time.time + playerSeeker.DelayBeforeSeeking;

            while (Time.time < startTime)
            {
                yield return null;
            }

            var timer = 0.0f;

            while (timer < timeToPlay)
            {
                // Time is normalised and eased in once here, then eased again per axis below,
                // which shapes the curve of the path.
                var t = Mathf.Clamp01(timer / (timeToPlay));
                var tWithEaseIn = EaseInQuad(t, 0.0f, 1.0f); // Starts slow and gradually accelerate

                // Calc the expected Vector 2 position of the seeker directionally towards the player
                var xDiff = _lastKnownPosition.x - origin.x;
                // The differences are recomputed every frame from _lastKnownPosition while the
                // origin stays fixed, so the path bends toward the player as they move.
                var yDiff = _lastKnownPosition.y - origin.y;

                if (playerSeeker.PlayerSeekerType == PlayerSeekerType.XPCoin)
                {
                    // Start going horizontal first then curves and ends going up.
                    _tempVector2.x = EaseInQuad(tWithEaseIn, origin.x, xDiff);
                    _tempVector2.y = EaseOutQuad(tWithEaseIn, origin.y, yDiff);
                }
                else if (playerSeeker.PlayerSeekerType == PlayerSeekerType.BountyIndicator)
                {
                    // Start going vertical first then curved and ends going left to right.
                    _tempVector2.x = EaseOutQuad(tWithEaseIn, origin.x, xDiff);
                    _tempVector2.y = EaseInQuad(tWithEaseIn, origin.y, yDiff);
                }

                playerSeeker.Transform.position = _tempVector2;

                timer += Time.deltaTime;
                yield return null;
            }

            // On arrival, coins trigger the equipped weapon's XP effect and the XP sound, and
            // bounty indicators trigger the collect animation and sound. The sounds play at the
            // last known position.
            if (playerSeeker.PlayerSeekerType == PlayerSeekerType.XPCoin)
            {
                var weapon = _isPrimaryEquipped ? _primaryWeapon : _secondaryWeapon;
                if (weapon != null)
                {
                    weapon.PlayXPEffect();
                }

                if (_xpAudio != null)
                {
                    _audioService.Play(_xpAudio, _lastKnownPosition, true);
                }
            }
            else if (playerSeeker.PlayerSeekerType == PlayerSeekerType.BountyIndicator)
            {
                PlayCollectBountyEffect();

                if (_bountySeekerCollectAudio != null)
                {
                    _audioService.Play(_bountySeekerCollectAudio, _lastKnownPosition, true);
                }
            }

            // Renderers are hidden first, but the seeker object lives for one more second before
            // release so its trail can fade.
            playerSeeker.SetRenderersEnabled(false);

            // Hold onto the visual a little so the trail can fade a bit
            timer = 0.0f;

            while (timer < 1.0f)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            // Only the first entry for this seeker is removed. StopPlayerSeekingEffects releases
            // any seeker whose routine did not reach this point.
            for (var i = 0; i < _playerSeekingEffectRoutines.Count; i++)
            {
                var routineInfo = _playerSeekingEffectRoutines[i];
                if (routineInfo.PlayerSeeker == playerSeeker)
                {
                    _playerSeekingEffectRoutines.RemoveAt(i);
                    break;
                }
            }

            playerSeeker.Release();
        }

        /// <summary>
        /// Quadratic ease-in from b to b + c. For example, t = 0.5, b = 0 and c = 10 give 2.5.
        /// </summary>
        private static float EaseInQuad(float t, float b, float c)
        {
            return (c * t * t) + b;
        }

        /// <summary>
        /// Quadratic ease-out from b to b + c. With t = 0.5, b = 0 and c = 10 it gives 7.5; both
        /// curves meet at b + c when t = 1.
        /// </summary>
        private static float EaseOutQuad(float t, float b, float c)
        {
            return -c * t * (t - 2f) + b;
        }

        /// <summary>
        /// Stops running routines and releases each seeker before clearing the list, so no pooled
        /// seeker stays checked out.
        /// </summary>
        private void StopPlayerSeekingEffects()
        {
            if (!_isLocalPlayer)
                return;

            if (_playerSeekingEffectRoutines != null)
            {
                for (var i = 0; i < _playerSeekingEffectRoutines.Count; i++)
                {
                    var effectData = _playerSeekingEffectRoutines[i];

                    var routine = effectData.Routine;
                    if (routine != null && routine.IsRunning)
                    {
                        routine.Stop();
                    }

                    effectData.PlayerSeeker.Release();
                }

                _playerSeekingEffectRoutines.Clear();
            }
            else
            {
                _logger.LogError("PlayerSeekingEffectRoutines is null!");
            }
        }

        /// <summary>
        /// Re-enables footsteps, restores the ragdoll and shows the pawn, then refreshes the alias
        /// label. It also clears the death data from SetKilledInfo and re-applies the overhead
        /// bounty effect if this pawn is still the target.
        /// </summary>
        private void Spawn()
        {
            _footstepEffect.enabled = true;
            _ragdoll.RestoreRagdoll();
            Show(true);
            if (_isLocalPlayer)
            {
                _spawnIndicator.Show(_isGhosted);
            }

            RefreshAliasVisibility();

            // The spawn animation and sound play only for a ghosted spawn. The shadow is shown
            // only when the pawn is not ghosted.
            if (_isGhosted)
            {
                PlaySpawnEffect();
            }
            _killingProjectileOffset = Vector2.zero;
            _isExplosive = false;

            //Player Spawned while being the bounty target.
            if (_bountyTargetID == _ownerID)
            {
                SetOverheadBountyEffect(true);
            }

            if (_actorShadowInstance != null && !_isGhosted)
            {
                _actorShadowInstance.Display(true);
            }
        }

        public void HidePlayerUI()
        {
            _uiContainer.gameObject.SetActive(false);
        }

        public void ShowPlayerUI()
        {
            _uiContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Configures the changed slot, then shows only the slot named by the signal, and only if
        /// visible. The equipped weapon data and the trail burst reset take effect for the new
        /// weapon.
        /// </summary>
        private void OnPlayerWeaponChanged(bool primary, Source.Core.WebServices.Data.Weapon weapon, WeaponVisualData weaponVisualData)
        {
            if (primary)
            {
                CreatePrimaryWeapon(weapon, weaponVisualData);
            }
            else
            {
                CreateSecondaryWeapon(weapon, weaponVisualData);
            }

            _secondaryWeapon.ShowWeapon(!primary && _visible);
            _primaryWeapon.ShowWeapon(primary && _visible);
            _isPrimaryEquipped = primary;
            _equippedWeapon = weapon;
            _trailBurstTimer = 0.0f;
        }

        /// <summary>
        /// Turns off the ragdoll and records the ghost state. Remote ghosted spawns are deferred
        /// through _spawnAtTime with footsteps off, and every other spawn happens at once. The
        /// check uses this view's own _isLocalPlayer flag.
        /// </summary>
        private void OnActorSpawned(bool isGhosted, bool isLocalPlayer, bool isInitialSpawn)
        {
            if (_ragdoll != null)
            {
                _ragdoll.ToggleRagdoll(false, Vector3.zero, false);
            }

            _isGhosted = isGhosted;

            if(!_isLocalPlayer && isGhosted)
            {
                _spawnAtTime = Time.time + MinimumShieldStrength;
                _footstepEffect.enabled = false;
            }
            else
            {
                Spawn();
            }
        }

        /// <summary>
        /// Clears every status effect, trail, HUD state, jetpack, shadow and kill-streak particle,
        /// hides the pawn, then starts the ragdoll or the jetpack death. The order matters:
        /// Show(false) disables the effect animator, and it is enabled again right after so it runs
        /// until OnRagdollDespawnBegin switches it off.
        /// </summary>
        private void OnActorDiedSignal(Vector2D projectileVelocity, bool isGibbed, bool isJetpackDeath)
        {
            _footstepEffect.enabled = false;
            _isDoubleDamge = false;
            _isFiring = false;
            _isJetpacking = false;
            SetOnFireEffect(false);
            SetDoubleDamageEffect(false);
            SetCarryingBombEffect(false);
            SetShieldEffect(0.0f);
            SetInvisibilityEffect(false);
            SetOverheadBountyEffect(false);
            SetStunEffect(false);
            SetSuperSpeedEffect(false);
            SetSuperShieldEffect(false);
            SetTriggerHappyEffect(false);
            SetSelfHealEffect(false);

            if (_primaryWeapon != null)
            {
                _primaryWeapon.UpdateTrailEffect(false);
            }

            if (_secondaryWeapon != null)
            {
                _secondaryWeapon.UpdateTrailEffect(false);
            }

            if (_isLocalPlayer && _ammoCircle != null)
            {
                _ammoCircle.SetScale(Vector3.one);
                _ammoCircle.SetFillColor(_customColours.AmmoCircleFill);
            }

            if (_jetpackEffect != null)
            {
                _jetpackEffect.ClearJetPack();
            }

            if (_actorShadowInstance != null)
            {
                _actorShadowInstance.Display(false);
            }

            if (_killStreakEffect != null)
            {
                _killStreakEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var emission = _killStreakEffect.emission;
                emission.enabled = false;
            }

            if (_killStreakEffectGameObject != null)
            {
                _killStreakEffectGameObject.SetActive(false);
            }

            Show(false);
            _effectAnimator.enabled = true;
            if (_ragdoll != null)
            {
                // A normal death launches the ragdoll with the projectile velocity and the offset
                // and explosive flag from SetKilledInfo. A jetpack death keeps the jetpack flame
                // on until EndJetpackDeath hides it.
                if (!isJetpackDeath)
                {
                    _ragdoll.StartRagdoll(-1, new Vector3(projectileVelocity.X, projectileVelocity.Y), _killingProjectileOffset, _isExplosive, isGibbed);
                }
                else
                {
                    _ragdoll.StartJetpackDeath();
                    _jetpackEffect.Display(true, _isLocalPlayer);
                }
            }

            if (_playerChatUI != null)
            {
                _playerChatUI.ClearChatUI();
            }

            RefreshAliasVisibility();
        }

        /// <summary>
        /// Stores the aim angle. For the local player it also mirrors the fuel gauge to the side
        /// away from the aim.
        /// </summary>
        private void OnPlayerAngleChanged(float angle)
        {
            _angle = angle;
            if (_isLocalPlayer)
            {
                // At 180 degrees or less the gauge's x is made negative, and above 180 it is made
                // positive. For example, x = 0.5 at an angle of 90 becomes -0.5, and x = -0.5 at
                // an angle of 270 becomes 0.5.
                var ccw = angle <= 180.0f;
                _fuelGaugePosition = _fuelGauge.Transform.localPosition;
                if (_fuelGaugePosition.x < 0.0f && !ccw)
                {
                    _fuelGaugePosition.x *= -1.0f;
                }
                else if (_fuelGaugePosition.x > 0.0f && ccw)
                {
                    _fuelGaugePosition.x *= -1.0f;
                }
                _fuelGauge.Transform.localPosition = _fuelGaugePosition;
            }
        }

        /// <summary>
        /// Routes each flag to its visual effect. Afterwards it starts or stops the flag's looping
        /// sound from _flagEffectMap, but skips the buff sounds for remote pawns.
        /// </summary>
        private void OnPawnFlagChanged(PawnFlag flag, bool value)
        {
            // When overheating changes while the pawn is charging, the sound switches: cooling
            // restarts the charge sound and overheating plays the decay sound.
            if (flag == PawnFlag.WeaponOverheating)
            {
                _isOverheated = value;
                if (_isFiring)
                {
                    if (!value)
                    {
                        ChargeWeapon();
                    }
                    else
                    {
                        UnChargeWeapon();
                    }
                }
            }
            else if (_equippedWeapon != null && flag == PawnFlag.WeaponCharging)
            {
                // Charge sounds follow the flag only when not overheated. _isFiring is recorded in
                // either case, and the trail and overheat handling read it.
                if (!_isOverheated)
                {
                    if (value)
                    {
                        ChargeWeapon();
                    }
                    else
                    {
                        UnChargeWeapon();
                    }
                }
                _isFiring = value;
            }
            else if (flag == PawnFlag.Jetpacking)
            {
                _isJetpacking = value;
                if (!_isLocalPlayer)
                {
                    _jetpackEffect.Display(_isJetpacking && _visible && !_isGhosted, false);
                }
            }
            else if (flag == PawnFlag.IsInvisible)
            {
                _isInvisible = value;
                SetInvisibilityEffect(value);
            }
            else if (flag == PawnFlag.IsDoubleDamage)
            {
                // Remote invisible pawns record the buff without showing it. SetInvisibilityEffect
                // applies it once they become visible.
                if (_isLocalPlayer || !_isInvisible)
                {
                    SetDoubleDamageEffect(value);
                }
                _isDoubleDamge = value;
            }
            else if (flag == PawnFlag.OnFire)
            {
                SetOnFireEffect(value);
            }
            else if (flag == PawnFlag.IsStunned)
            {
                SetStunEffect(value);
            }
            else if (flag == PawnFlag.IsSuperSpeed)
            {
                SetSuperSpeedEffect(value);
            }
            else if (flag == PawnFlag.IsSuperShield)
            {
                SetSuperShieldEffect(value);
            }
            else if (flag == PawnFlag.IsSelfHeal)
            {
                SetSelfHealEffect(value);
            }
            else if (flag == PawnFlag.IsTriggerHappy)
            {
                if (_isLocalPlayer || !_isInvisible)
                {
                    SetTriggerHappyEffect(value);
                }

                _isTriggerHappy = value;
            }
            else if (flag == PawnFlag.IsCarryingBomb)
            {
                SetCarryingBombEffect(value);
            }

            //Only locals hear these server events
            //This is to avoid challenges with predicting remote states
            if (flag == PawnFlag.IsSuperSpeed ||
                flag == PawnFlag.IsSuperShield ||
                flag == PawnFlag.IsTriggerHappy ||
                flag == PawnFlag.IsSelfHeal)
            {
                if (!_isLocalPlayer)
                {
                    return;
                }
            }
            
            // A flag switching on starts its sound and stores the returned id back into the map,
            // so TurnOffEffectAudio and OnDestroy can stop it later. A flag switching off stops
            // whatever sound is recorded.
            PawnFlagAudio item;
            if (value && _flagEffectMap.TryGetValue((int)flag, out item))
            {
                if (item.EffectAudio != null)
                {
                    item.EffectAudioId = _audioService.Play(item.EffectAudio, _transform.position, _isLocalPlayer);
                    _flagEffectMap[(int)flag] = item;
                }
            }
            else if (!value)
            {
                TurnOffEffectAudio(flag);
            }
        }

        private void OnPlayerShieldChanged(float ratio)
        {
            SetShieldEffect(ratio);
        }

        /// <summary>
        /// Each view receives the shot signal, so it filters by owner id. The trail burst lets even
        /// a brief shot show a trail for at least MinimumTrailEffectDuration.
        /// </summary>
        private void OnShotFired(PawnFacade player)
        {
            if (player.PlayerID == _ownerID)
            {
                _trailBurstTimer = MinimumTrailEffectDuration;
                _actorAnimator.ShotFired();
            }
        }

        /// <summary>
        /// The ratio is stored for any weapon, but only primary-weapon updates reach the local ammo
        /// circle.
        /// </summary>
        private void OnAmmoChanged(bool isPrimary, float ratio)
        {
            _ammoRemaining = ratio;
            if (_isLocalPlayer && isPrimary && _ammoCircle != null)
            {
                _ammoCircle.SetAmmo(ratio);
            }
        }

        /// <summary>
        /// Only primary-weapon cooldowns on the local view update the circle's fill and colour.
        /// </summary>
        private void OnWeaponCooldownChanged(bool primary, float fill)
        {
            if (primary && _isLocalPlayer)
            {
                SetAmmoCircleFill(fill);
            }
        }

        /// <summary>
        /// Starts the grow phase of the pulse only when the touch actually fires. Touch up starts
        /// the shrink phase only once firing has stopped.
        /// </summary>
        private void OnTouchDown(InputEventData data)
        {
            if (_isLocalPlayer && _inputDevice.IsFiring)
            {
                _scaleTimer = 0.0f;
                _isTouchingDown = true;
            }
        }

        private void OnTouchUp(InputEventData data)
        {
            if (_isLocalPlayer && !_inputDevice.IsFiring)
            {
                _scaleTimer = 0.0f;
                _isTouchingDown = false;
            }
        }

        /// <summary>
        /// Damage is the drop from the previously stored health. _health starts at 0, so the first
        /// update gives negative damage and plays nothing. For example, 100 to 40 is 60 damage, and
        /// thresholds are checked from high to low, so only the largest matching sound plays.
        /// </summary>
        private void OnHealthChanged(int health)
        {
            var damage = _health - health;
            if (_isLocalPlayer)
            {
                if (damage > 0 && _audioService != null)
                {
                    if (damage >= _gameSettings.GameplaySettings.HighDamageAudioThreshhold)
                    {
                        if (_highDamageAudio != null)
                        {
                            _audioService.Play(_highDamageAudio, _transform.position);
                        }
                    }
                    else if (damage >= _gameSettings.GameplaySettings.MediumDamageAudioThreshhold)
                    {
                        if (_mediumDamageAudio != null)
                        {
                            _audioService.Play(_mediumDamageAudio, _transform.position);
                        }
                    }
                    else if (damage >= _gameSettings.GameplaySettings.LowDamageAudioThreshhold)
                    {
                        if (_lowDamageAudio != null)
                        {
                            _audioService.Play(_lowDamageAudio, _transform.position);
                        }
                    }
                }
            }

            _health = health;
        }

        /// <summary>
        /// A streak of 3 or more on a living, non-ghosted pawn turns the particle on and lengthens
        /// it. Any other value stops and clears it.
        /// </summary>
        private void OnKillStreakChanged(int streak)
        {
            if (_health > 0 && !_isGhosted && streak >= 3)
            {
                _killStreakEffectGameObject.SetActive(true);
                var emission = _killStreakEffect.emission;
                emission.enabled = true;
                if (_killStreakEffect != null && _gameSettings != null)
                {
                    var extendModule = _killStreakEffect.main;
                    var baseExtendModifier = _gameSettings.PlayerSettings.KillStreakParticleExtendRatio;
                    // Lifetime grows linearly past the third kill. For example, a base of 1, an
                    // extend ratio of 0.5 and a streak of 5 give 1 + 2 × 1 × 0.5 = 2.
                    extendModule.startLifetimeMultiplier = _killStreakBaseLifetime + (streak - 3) * _killStreakBaseLifetime * baseExtendModifier;

                }
            }
            else
            {
                _killStreakEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var emission = _killStreakEffect.emission;
                emission.enabled = false;
                _killStreakEffectGameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reacts only when this pawn is the victim of another player and the hit landed on the
        /// player rather than on another entity. Hit plays when the local client caused the damage
        /// to a pawn it does not own; otherwise HitOther plays.
        /// </summary>
        private void OnPlayerDamaged(BasePlayerController victim, BasePlayerController instigator, GameEntity hitEntity, int damage)
        {
            if (victim != null && instigator != null && victim != instigator && victim.PlayerID == _ownerID)
            {
                // Make sure that the victim is a player
                if (hitEntity == null && damage > 0)
                {
                    if (damage > 0 && !victim.IsOwner && instigator.IsOwner)
                    {
                        _effectAnimator.SetTrigger(HitParam);
                    }
                    else if (damage > 0)
                    {
                        _effectAnimator.SetTrigger(HitOtherParam);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the effect animator that OnActorDiedSignal left running through the ragdoll's
        /// death.
        /// </summary>
        private void OnRagdollDespawnBegin(Ragdoll doll)
        {
            _effectAnimator.enabled = false;
        }

        /// <summary>
        /// Every view stores the new target id. Only the target's own view, and only while that
        /// pawn is alive, shows the overhead effect and plays both sounds. The Invisible bool is
        /// set again so an invisible target keeps its invisibility look alongside the bounty
        /// effect.
        /// </summary>
        private void OnBountyAvailable(PawnFacade targetPlayer, int rarity, double expirationTime)
        {
            _bountyTargetID = targetPlayer.PlayerID;
            if (targetPlayer.PlayerID == _ownerID && targetPlayer.IsAlive)
            {
                if(_isInvisible)
                {
                    _effectAnimator.SetBool(InvisibleParam, true);
                }

                SetOverheadBountyEffect(true);

                if (_audioService != null && _bountyActiveAudio != null && _bountyActiveVOAudio != null)
                {
                    _audioService.Play(_bountyActiveAudio);
                    _audioService.Play(_bountyActiveVOAudio);
                }
            }
        }

        /// <summary>
        /// The local view plays the bounty seeker from the target's position. A remote view that
        /// was the target removes its overhead effect and plays the acquired sounds. Every view
        /// then clears the target id.
        /// </summary>
        private void OnBountyCompleted(PawnFacade bountyTarget)
        {
            // If our client is the winner and we want to show client the killed target, then the following needs to happen
            // We need to show a breadcrumb of XP from the killed target into our weapon instead since our client is the winner
            if (_isLocalPlayer)
            {
                // Local player may be null if the server decides  that the winner couldnt possibly be local player
                if (bountyTarget != null)
                {
                    PlayBountyKillEffect(bountyTarget.Position);
                }
            }
            else
            {
                if (_bountyTargetID == _ownerID)
                {
                    SetOverheadBountyEffect(false);

                    if (_audioService != null && _bountyAcquiredAudio != null && _bountyAcquiredVOAudio != null)
                    {
                        _audioService.Play(_bountyAcquiredAudio);
                        _audioService.Play(_bountyAcquiredVOAudio);
                    }
                }
            }
            _bountyTargetID = -1;
        }

        /// <summary>
        /// The target's view removes the overhead effect and plays the sound pair for expiry or
        /// departure. An unknown status is logged and plays nothing; the target id is cleared in
        /// every case.
        /// </summary>
        private void OnBountyLost(BountyLostStatus bountyLostStatus)
        {
            if (_bountyTargetID == _ownerID)
            {
                SetOverheadBountyEffect(false);

                AudioEvent audioEvent = null;
                AudioEvent voAudioEvent = null;

                switch (bountyLostStatus)
                {
                    case BountyLostStatus.BountyExpired:
                        audioEvent = _bountyExpiredAudio;
                        voAudioEvent = _bountyExpiredVOAudio;
                        break;
                    case BountyLostStatus.BountyLeft:
                        audioEvent = _bountyLostAudio;
                        voAudioEvent = _bountyLostVOAudio;
                        break;
                    default:
                        LogError($"Unsupported {nameof(BountyLostStatus)}: {bountyLostStatus}");
                        break;
                }

                if (_audioService != null && audioEvent != null && voAudioEvent != null)
                {
                    _audioService.Play(audioEvent);
                    _audioService.Play(voAudioEvent);
                }
            }
            _bountyTargetID = -1;
        }

        /// <summary>
        /// Spectating removes this view's overhead bounty effect and forgets the target, so a later
        /// Spawn does not restore it.
        /// </summary>
        private void OnSpectateRequestGranted()
        {
            if (_bountyTargetID == _ownerID)
            {
                SetOverheadBountyEffect(false);
            }
            _bountyTargetID = -1;
        }

        /// <summary>
        /// The argument is ignored; visibility is recomputed from the user setting and the pawn's
        /// current state.
        /// </summary>
        private void OnShowAliasNames(bool showAliasName)
        {
            RefreshAliasVisibility();
        }
    }
}
