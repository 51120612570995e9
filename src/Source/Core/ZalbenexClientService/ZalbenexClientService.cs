/*
 * Bridges the networked room and the local game simulation on the client. Server messages arrive
 * through the Neon service's message listeners and are decoded field by field, in wire order, into
 * injected signals that the rest of the client subscribes to; outgoing requests come in as signals
 * and are written back as messages. Joining a room builds a fresh NorviRioCore, which Tick then
 * advances in fixed timesteps while connected. Spawn and despawn signals keep the game's entity
 * registry and the pawn, player and robot facade lists in step with the network. Leaving,
 * disconnecting or reloading resets that per-room state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorviRio.Core;
using NorviRio.Server;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Utils;
using Neon.Debug;
using NeonUnityClient;
using NeonUnityClient.Debugging;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Game.Objects.Other.Client;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Players.Client;
using Source.Game.Objects.Projectiles;
using Source.Game.Objects.Robots.Client;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Menus.Lobby;
using UnityEngine;

namespace Source.Core.ZalbenexClientService
{
    /// <summary>
    /// Constructed by the dependency injector with its required collaborators; Inject properties
    /// are filled afterwards and DelayInject ones later still, before DelayedInitialize runs. Each
    /// network listener, signal handler and event hooked up in the constructor is paired with a
    /// removal in Dispose. Most per-room state (_game, _players, _pawns, RoomID) exists only
    /// between OnJoinedRoom and OnLeftRoom or a disconnect, so handlers that touch _game assume a
    /// room is joined.
    /// </summary>
    public sealed class ZalbenexClientService : IZalbenexClientService, ITickable, IGizmoTicker, IDisposable, IDelayedInitialize, IBaseTicker
    {
        private GameClient _client;
        private NeonSettings _neonSettings;
        private INeonService _neonService;
        private IDataService _dataService;
        private IStorageService _storageService;
        private ISBMLog _logger;
        /// <summary>
        /// Set true only after the server approves a join request; cleared again by an approved
        /// spectate request, a server disconnect or an application reload.
        /// </summary>
        private bool _localPlayerHasJoined;

        /// <summary>
        /// Client-predicted projectile facades, keyed by the projectile's ShotSequence byte, so at
        /// most 256 can be tracked at once. Entries are added when the game predicts a shot and
        /// removed when it is destroyed, replaced by the server's entity, or when the room or
        /// gameplay scene is left. Dictionary.Add throws if a sequence is reused while its entry is
        /// still present.
        /// </summary>
        private readonly Dictionary<byte, IEntityFacade> _predictedProjectileFacades = new Dictionary<byte, IEntityFacade>();

        /// <summary>
        /// Filled later than the Inject properties, so it may still be null in the constructor and
        /// in OnJoinedRoom; DelayedInitialize hands it to an existing game once it arrives.
        /// </summary>
        [DelayInject]
        private IInputDevice InputDevice { get; set; }

        [Inject]
        private ISceneLoader SceneLoader { get; set; }

        [Inject]
        private IPlayerCache PlayerCache { get; set; }

        [Inject]
        private RoundEndStats RoundStats { get; set; }

        [Inject]
        private LoadoutChangedSignal LoadoutChangedSignal { get; set; }

        [Inject]
        private JumperHitSignal JumperHitSignal { get; set; }

        [Inject]
        private AirstrikeStartedSignal AirstrikeStartedSignal { get; set; }

        [Inject]
        private PostJoinRoomSignal PostJoinRoomSignal { get; set; }

        [Inject]
        private RoundStatsReceivedSignal RoundStatsReceivedSignal { get; set; }

        [Inject]
        private SpectateListChangedSignal SpectateListChangedSignal { get; set; }

        [Inject]
        private BountyAvailableSignal BountyAvailableSignal { get; set; }

        [Inject]
        private BountyCompletedSignal BountyCompletedSignal { get; set; }

        [Inject]
        private BountyLostSignal BountyLostSignal { get; set; }

        [Inject]
        private PerkActivatedSignal PerkActivatedSignal { get; set; }

        [Inject]
        private PickupSpawnScheduledSignal PickupSpawnScheduledSignal { get; set; }

        [Inject]
        private PickupSpawnsCancelledSignal PickupSpawnsCancelledSignal { get; set; }

        [Inject]
        private PredictedProjectileSpawnedSignal PredictedProjectileSpawnedSignal { get; set; }

        [Inject]
        private BombPickedUpSignal BombPickedUpSignal { get; set; }

        [Inject]
        private BombDroppedSignal BombDroppedSignal { get; set; }

        [Inject]
        private BombScoredSignal BombScoredSignal { get; set; }

        [Inject]
        private BombResetSignal BombResetSignal { get; set; }

        [Inject]
        private AvatarChangedMessageReceivedSignal AvatarChangedMessageReceivedSignal { get; set; }

        [Inject]
        private LoadoutConfirmedSignal LoadoutConfirmedSignal { get; set; }

        // Properties

        public ReadOnlyCollection<BasePlayerController> Players { get { return _players; } }
        /// <summary>
        /// Both read-only views are taken from the current game in OnJoinedRoom and set back to
        /// null by OnLeftRoom, so they are null whenever no room is joined.
        /// </summary>
        public ReadOnlyCollection<IPlayableEntity> Pawns { get { return _pawns; } }

        /// <summary>
        /// The three facade lists are created once in the constructor and live across rooms;
        /// entries are added by OnPostFacadeSpawned and removed by OnEntityFacadeRemoved.
        /// </summary>
        public ReadOnlyCollection<PawnFacade> PawnFacades { get { return _pawnFacades.ReadOnlyList; } }
        public ReadOnlyCollection<PlayerFacade> PlayerFacades { get { return _playerFacades.ReadOnlyList; } }
        public ReadOnlyCollection<NeonRobotFacade> RobotFacades { get { return _robotFacades.ReadOnlyList; } }

        public PawnFacade LocalPlayerFacade { get { return _localPlayerFacade; } }
        public BasePlayerController LocalPlayer { get { return _localPlayer; } }

        /// <summary>
        /// Reads straight through _game, so it can only be used while a room is joined; with no
        /// game it fails on the null reference.
        /// </summary>
        public AABB2D MapBounds { get { return _game.GameArena.Bounds; } }
        public NorviRioCore GameInstance { get { return _game; } }

        /// <summary>
        /// True only when a client exists and its status is exactly Connected; any other status,
        /// including one still connecting, reads as false.
        /// </summary>
        public bool Connected { get { return _client != null && _client.Status == ConnectionStatus.Connected; } }

        /// <summary>
        /// Read from the join payload in OnJoinedRoom and reset to 0 on leaving the room or losing
        /// the server connection.
        /// </summary>
        public int RoomID { get; private set; }

        /// <summary>
        /// One list instance, cleared and refilled in place on each spectator update, so
        /// SpectatorNames and the signal argument always refer to the same object.
        /// </summary>
        private readonly List<string> _spectatorNames = new List<string>();

        public List<string> SpectatorNames { get { return _spectatorNames; } }
        public string RoomCode { get { return _roomCode; } }

        //Room Data
        public int MaxPlayers { get { return _maxPlayers; } }
        /// <summary>
        /// Only meaningful in custom rooms: read from the join payload and cleared by a new join
        /// request, by leaving the room, or when a custom game reaches GameOver.
        /// </summary>
        public bool IsRejoining { get { return _isRejoining; } }
        public GameTeam RejoinTeam { get { return _rejoinTeam; } }

        public bool LocalPlayerHasJoined { get { return _localPlayerHasJoined; } }

        /// <summary>
        /// Seconds per simulation step, taken from the live game; Tick uses it as the fixed step
        /// size and to size the accumulator cap.
        /// </summary>
        public float Timestep { get { return _game.Timestep; } }

        private ExposableList<PawnFacade> _pawnFacades;
        private ExposableList<PlayerFacade> _playerFacades;
        private ExposableList<NeonRobotFacade> _robotFacades;
        private string _roomCode;
        private int _maxPlayers;
        private bool _isRejoining;
        private GameTeam _rejoinTeam;

        // Private member variables
        private NorviRioCore _game;
        private ReadOnlyCollection<BasePlayerController> _players;
        private ReadOnlyCollection<IPlayableEntity> _pawns;
        private PawnFacade _localPlayerFacade;
        private BasePlayerController _localPlayer;

        /// <summary>
        /// Pickup respawn schedules waiting to be announced. They are filled from the join payload,
        /// from pickup messages and from full schedule lists, then fired and cleared by Tick once
        /// the Neon service reports SpawnFacades.
        /// </summary>
        private List<QueuedPickupScheduleInfo> _queuedPickupSchedules = new List<QueuedPickupScheduleInfo>();

        /// <summary>
        /// Unsimulated frame time carried between Tick calls; reset to zero when a room is joined.
        /// </summary>
        private float _fixedTickAccum;

        /// <summary>
        /// Facade named by the last BountyAvailable message; the BountyCompleted message carries no
        /// target, so this stored value is what its signal reports.
        /// </summary>
        private PawnFacade _bountyTarget;

        private PostGameTickSignal _postGameTickSignal;
        private RequestJoinSignal _requestJoin;
        private RequestSpectateSignal _requestSpectate;
        private RequestTeamChangeSignal _requestTeamChange;
        private RequestLoadoutSignal _requestLoadout;
        private SendChatMessageSignal _sendChatMessage;
        private SendChatWindowToggledSignal _sendChatWindowToggled;

        private JoinedRoomSignal _joinedRoom;
        private LeftRoomSignal _leftRoom;
        private JoinRequestGrantedSignal _joinRequestGranted;
        private JoinRequestDeniedSignal _joinRequestDenied;
        private SpectateRequestGrantedSignal _spectateRequestGranted;
        private SpectateRequestDeniedSignal _spectateRequestDenied;

        private GameKillAwardSignal _gameKillAward;
        private GameMedalSignal _gameMedalAward;
        private SpreeStartedSignal _spreeStarted;
        private SpreeEndedSignal _spreeEnded;

        private PawnKilledSignal _pawnKilled;
        private PlayerDamagedSignal _playerDamaged;

        private LocalPawnCreatedSignal _localPlayerCreated;
        private LocalPawnDestroyedSignal _localPlayerDestroyed;

        private PlayerCreatedSignal _basePlayerCreated;
        private PlayerDestroyedSignal _basePlayerDestroyed;

        private EntitySpawnedSignal _entitySpawned;
        private PostFacadeSpawnedSignal _postFacadeSpawned;
        private PostEntitySpawnedSignal _postEntitySpawned;
        private EntityDespawnedSignal _entityDespawned;
        private EntityFacadeRemovedSignal _entityFacadeRemoved;

        private ApplicationReloadSignal _reloadSignal;

        private MapVoteCandidateResponseSignal _mapVoteCandidateResponseSignal;
        private GameStateChangedSignal _gameStateChangedSignal;

        private CozyBarPressedSignal _cozyBarPressedSignal;

        private DisconnectedSignal _disconnectedSignal;

        private PickupSpawnedSignal _pickupSpawnedSignal;
        private PickupDespawnedSignal _pickupDespawnSignal;

        private ChatMessageReceivedSignal _chatMessageReceivedSignal;
        private ChatWindowToggledSignal _chatWindowToggledSignal;

        private MapChangedSignal _mapChangedSignal;
        private SendMapVoteCandidateRequestSignal _sendMapVoteCandidateRequestSignal;
        private MapVotesUpdatedSignal _mapVotesUpdatedSignal;
        private SendMapVoteSignal _sendMapVoteSignal;

        private AvatarChangeConfirmedSignal _avatarChangeConfirmedSignal;

        public ZalbenexClientService(GameClient client, NeonSettings neonSettings, INeonService neonService,
                                    IDataService dataService, IStorageService storageService, ISBMLog logger, 
                                    ISceneLoader sceneLoader, PostGameTickSignal postGameTickSignal,
                                    RequestJoinSignal requestJoin, RequestSpectateSignal requestSpectate,
                                    RequestTeamChangeSignal requestTeamChange, RequestLoadoutSignal requestLoadout,
                                    SendChatMessageSignal sendChatMessage, SendChatWindowToggledSignal sendChatWindowToggledSignal,
                                    JoinedRoomSignal joinedRoom, LeftRoomSignal leftRoom, JoinRequestGrantedSignal joinRequestGranted,
                                    JoinRequestDeniedSignal joinRequestDenied,
                                    SpectateRequestGrantedSignal spectateRequestGranted, SpectateRequestDeniedSignal spectateRequestDenied,
                                    GameKillAwardSignal gameKillAward, GameMedalSignal gameMedalAward,
                                    SpreeStartedSignal spreeStarted, SpreeEndedSignal spreeEnded,
                                    PawnKilledSignal pawnKilled, PlayerDamagedSignal playerDamaged,
                                    LocalPawnCreatedSignal localPlayerCreated, LocalPawnDestroyedSignal localPlayerDestroyed,
                                    EntitySpawnedSignal entitySpawned, EntityDespawnedSignal entityDespawned,
                                    EntityFacadeRemovedSignal entityFacadeRemoved, PostFacadeSpawnedSignal postFacadeSpawned,
                                    PostEntitySpawnedSignal postEntitySpawned, DisconnectedSignal disconnectedSignal,
                                    ApplicationReloadSignal reloadSignal, PickupSpawnedSignal pickupSpawnedSignal, 
                                    PickupDespawnedSignal pickupDespawnedSignal,  ChatMessageReceivedSignal chatMessageReceivedSignal,
                                    ChatWindowToggledSignal chatWindowToggledSignal, MapChangedSignal mapChangedSignal, 
                                    PlayerCreatedSignal basePlayerCreated, PlayerDestroyedSignal basePlayerDestroyed,
                                    SendMapVoteCandidateRequestSignal sendMapVoteCandidateRequestSignal, MapVoteCandidateResponseSignal mapVoteCandidateResponseSignal,
                                    MapVotesUpdatedSignal mapVotesUpdatedSignal, SendMapVoteSignal sendMapVoteSignal,
                                    CozyBarPressedSignal cozyBarPressedSignal, GameStateChangedSignal gameStateChangedSignal, AvatarChangeConfirmedSignal avatarChangeConfirmedSignal)
        {
            //assign fields first - these aren't optional
            _client = client;
            _neonSettings = neonSettings;
            _neonService = neonService;
            _dataService = dataService;
            _storageService = storageService;
            _logger = logger;

            SceneLoader = sceneLoader;

            _postGameTickSignal = postGameTickSignal;

            _mapChangedSignal = mapChangedSignal;

            _requestJoin = requestJoin;
            _requestSpectate = requestSpectate;
            _requestTeamChange = requestTeamChange;
            _requestLoadout = requestLoadout;
            _sendChatMessage = sendChatMessage;
            _sendChatWindowToggled = sendChatWindowToggledSignal;

            _chatMessageReceivedSignal = chatMessageReceivedSignal;
            _chatWindowToggledSignal = chatWindowToggledSignal;

            _sendMapVoteCandidateRequestSignal = sendMapVoteCandidateRequestSignal;
            _mapVoteCandidateResponseSignal = mapVoteCandidateResponseSignal;
            _mapVotesUpdatedSignal = mapVotesUpdatedSignal;
            _sendMapVoteSignal = sendMapVoteSignal;

            _cozyBarPressedSignal = cozyBarPressedSignal;
            _gameStateChangedSignal = gameStateChangedSignal;
            _avatarChangeConfirmedSignal = avatarChangeConfirmedSignal;
            
            //These signals can be fired from a source outside of this service
            _joinedRoom = joinedRoom;
            _leftRoom = leftRoom;

            _entitySpawned = entitySpawned;
            _postFacadeSpawned = postFacadeSpawned;
            _postEntitySpawned = postEntitySpawned;
            _entityDespawned = entityDespawned;
            _entityFacadeRemoved = entityFacadeRemoved;

            _joinRequestGranted = joinRequestGranted;
            _joinRequestDenied = joinRequestDenied;
            
            _spectateRequestGranted = spectateRequestGranted;
            _spectateRequestDenied = spectateRequestDenied;

            _gameKillAward = gameKillAward;
            _gameMedalAward = gameMedalAward;
            _spreeStarted = spreeStarted;
            _spreeEnded = spreeEnded;

            _pawnKilled = pawnKilled;
            _playerDamaged = playerDamaged;
            _localPlayerCreated = localPlayerCreated;
            _localPlayerDestroyed = localPlayerDestroyed;

            _basePlayerCreated = basePlayerCreated;
            _basePlayerDestroyed = basePlayerDestroyed;

            _reloadSignal = reloadSignal;
            _disconnectedSignal = disconnectedSignal;
            _pickupDespawnSignal = pickupDespawnedSignal;
            _pickupSpawnedSignal = pickupSpawnedSignal;

            // Register message handlers
            if (_neonService != null)
            {
                _neonService.AddMessageListener(MsgType.MsgJoinRequestResponse, OnJoinRequestResponse);
                _neonService.AddMessageListener(MsgType.MsgSpectateRequestResponse, OnSpectateRequestResponse);
                _neonService.AddMessageListener(MsgType.MsgGetAward, OnGetAward);
                _neonService.AddMessageListener(MsgType.MsgSpreeStarted, OnSpreeStarted);
                _neonService.AddMessageListener(MsgType.MsgSpreeEnded, OnSpreeEnded);
                _neonService.AddMessageListener(MsgType.MsgPlayerKilled, OnPlayerKilled);
                _neonService.AddMessageListener(MsgType.MsgPlayerDamaged, OnPlayerDamaged);
                _neonService.AddMessageListener(MsgType.MsgPickup, OnPickedUp);
                _neonService.AddMessageListener(MsgType.MsgPlayerChat, OnPlayerChat);
                _neonService.AddMessageListener(MsgType.MsgPlayerChatWindowToggled, OnPlayerChatWindowToggled);
                _neonService.AddMessageListener(MsgType.MsgPlayerLoadout, OnPlayerLoadout);
                _neonService.AddMessageListener(MsgType.MsgJumperHit, OnJumperHit);
                _neonService.AddMessageListener(MsgType.MsgAirstrikeStarted, OnAirstrikeStarted);
                _neonService.AddMessageListener(MsgType.MsgRoundStats, OnRoundStatsReceived);
                _neonService.AddMessageListener(MsgType.MsgSpectatorList, OnSpectatorListUpdated);
                _neonService.AddMessageListener(MsgType.MsgMapVoteCandidateResponse, OnMapVoteCandidateResponse);
                _neonService.AddMessageListener(MsgType.MsgMapVotesUpdated, OnMapVotesUpdated);
                _neonService.AddMessageListener(MsgType.MsgBountyAvailable, OnBountyAvailable);
                _neonService.AddMessageListener(MsgType.MsgBountyCompleted, OnBountyCompleted);
                _neonService.AddMessageListener(MsgType.MsgBountyLost, OnBountyLost);
                _neonService.AddMessageListener(MsgType.MsgPerkActivated, OnPerkActivated);
                _neonService.AddMessageListener(MsgType.MsgReceivedScheduledPickupSpawns, OnReceivedScheduledPickupSpawnList);
                _neonService.AddMessageListener(MsgType.MsgBombDropped, OnBombDropped);
                _neonService.AddMessageListener(MsgType.MsgBombPickedUp, OnBombPickedUp);
                _neonService.AddMessageListener(MsgType.MsgBombReset, OnBombReset);
                _neonService.AddMessageListener(MsgType.MsgBombScored, OnBombScored);
                _neonService.AddMessageListener(MsgType.MsgDestroyProjectile, OnDestroyProjectile);
                _neonService.AddMessageListener(MsgType.MsgAvatarChanged, OnAvatarChanged);
            }

            // Register signals
            _joinedRoom.Register(OnJoinedRoom);
            _leftRoom.Register(OnLeftRoom);
            _entitySpawned.Register(OnEntitySpawned);
            _postEntitySpawned.Register(OnPostEntitySpawned);
            _postFacadeSpawned.Register(OnPostFacadeSpawned);
            _entityDespawned.Register(OnEntityDespawned);
            _entityFacadeRemoved.Register(OnEntityFacadeRemoved);
            _requestJoin.Register(RequestJoin);
            _requestSpectate.Register(RequestSpectate);
            _requestTeamChange.Register(RequestTeamChange);
            _requestLoadout.Register(RequestLoadout);
            _sendChatMessage.Register(SendChatMessage);
            _sendChatWindowToggled.Register(SendChatWindowToggled);
            _disconnectedSignal.Register(OnServerDisconnected);
            _reloadSignal.Register(OnApplicationReload);
            _mapChangedSignal.Register(OnMapChanged);
            _sendMapVoteCandidateRequestSignal.Register(SendMapVoteCandidateRequest);
            _sendMapVoteSignal.Register(SendMapVoteSignal);
            _cozyBarPressedSignal.Register(OnCozyBarPressed);
            _gameStateChangedSignal.Register(OnGameStateChanged);
            _avatarChangeConfirmedSignal.Register(SendMsgAvatarChanged);
            
            // Register events
            if (SceneLoader != null)
            {
                SceneLoader.SceneChanged += SceneLoaderOnSceneChanged;
            }
            else
            {
                _logger.LogError($"{nameof(SceneLoader)} is null!");
            }

            _pawnFacades = new ExposableList<PawnFacade>();
            _playerFacades = new ExposableList<PlayerFacade>();
            _robotFacades = new ExposableList<NeonRobotFacade>();

            // Process-wide hook: while this service is alive, any unhandled exception in the
            // application domain is logged through this service's logger.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledAppException;
        }

        /// <summary>
        /// Runs after delayed injection has supplied InputDevice. When a room was already joined
        /// before it arrived, this hands the device to the running game; otherwise OnJoinedRoom
        /// passes it into the new game's constructor.
        /// </summary>
        public void DelayedInitialize()
        {
            if (InputDevice != null)
            {
                if (_game != null)
                {
                    _game.InputDevice = InputDevice;
                }
            }
            else
            {
                _logger.LogError("Unable to find input device!");
            }
        }

        /// <summary>
        /// Detaches listeners, signal handlers and events, then nulls references so this instance
        /// no longer holds the game, services or signals. After Dispose nothing here may be called,
        /// because handlers and properties dereference the nulled fields.
        /// </summary>
        public void Dispose()
        {
            // Remove listeners
            if (_neonService != null)
            {
                _neonService.RemoveMessageListener(MsgType.MsgJoinRequestResponse, OnJoinRequestResponse);
                _neonService.RemoveMessageListener(MsgType.MsgSpectateRequestResponse, OnSpectateRequestResponse);
                _neonService.RemoveMessageListener(MsgType.MsgGetAward, OnGetAward);
                _neonService.RemoveMessageListener(MsgType.MsgSpreeStarted, OnSpreeStarted);
                _neonService.RemoveMessageListener(MsgType.MsgSpreeEnded, OnSpreeEnded);
                _neonService.RemoveMessageListener(MsgType.MsgPlayerKilled, OnPlayerKilled);
                _neonService.RemoveMessageListener(MsgType.MsgPlayerDamaged, OnPlayerDamaged);
                _neonService.RemoveMessageListener(MsgType.MsgPickup, OnPickedUp);
                _neonService.RemoveMessageListener(MsgType.MsgJumperHit, OnJumperHit);
                _neonService.RemoveMessageListener(MsgType.MsgAirstrikeStarted, OnAirstrikeStarted);
                _neonService.RemoveMessageListener(MsgType.MsgRoundStats, OnRoundStatsReceived);
                _neonService.RemoveMessageListener(MsgType.MsgSpectatorList, OnSpectatorListUpdated);
                _neonService.RemoveMessageListener(MsgType.MsgMapVoteCandidateResponse, OnMapVoteCandidateResponse);
                _neonService.RemoveMessageListener(MsgType.MsgMapVotesUpdated, OnMapVotesUpdated);
                _neonService.RemoveMessageListener(MsgType.MsgBountyAvailable, OnBountyAvailable);
                _neonService.RemoveMessageListener(MsgType.MsgBountyCompleted, OnBountyCompleted);
                _neonService.RemoveMessageListener(MsgType.MsgBountyLost, OnBountyLost);
                _neonService.RemoveMessageListener(MsgType.MsgPerkActivated, OnPerkActivated);
                _neonService.RemoveMessageListener(MsgType.MsgReceivedScheduledPickupSpawns, OnReceivedScheduledPickupSpawnList);
                _neonService.RemoveMessageListener(MsgType.MsgBombDropped, OnBombDropped);
                _neonService.RemoveMessageListener(MsgType.MsgBombPickedUp, OnBombPickedUp);
                _neonService.RemoveMessageListener(MsgType.MsgBombReset, OnBombReset);
                _neonService.RemoveMessageListener(MsgType.MsgBombScored, OnBombScored);
                _neonService.RemoveMessageListener(MsgType.MsgDestroyProjectile, OnDestroyProjectile);
            }

            // Unregister signals
            if(_joinedRoom != null) _joinedRoom.UnRegister(OnJoinedRoom);
            if(_leftRoom != null) _leftRoom.UnRegister(OnLeftRoom);
            if(_entitySpawned != null) _entitySpawned.UnRegister(OnEntitySpawned);
            if(_postEntitySpawned != null) _postEntitySpawned.UnRegister(OnPostEntitySpawned);
            if(_postFacadeSpawned != null) _postFacadeSpawned.UnRegister(OnPostFacadeSpawned);
            if(_entityDespawned != null) _entityDespawned.UnRegister(OnEntityDespawned);
            if(_requestJoin != null) _requestJoin.UnRegister(RequestJoin);
            if(_requestSpectate != null) _requestSpectate.UnRegister(RequestSpectate);
            if(_requestTeamChange != null) _requestTeamChange.UnRegister(RequestTeamChange);
            if(_requestLoadout != null) _requestLoadout.UnRegister(RequestLoadout);
            if(_sendChatMessage != null) _sendChatMessage.UnRegister(SendChatMessage);
            if(_sendMapVoteCandidateRequestSignal != null) _sendMapVoteCandidateRequestSignal.UnRegister(SendMapVoteCandidateRequest);
            if(_sendChatWindowToggled != null) _sendChatWindowToggled.UnRegister(SendChatWindowToggled);
            if(_disconnectedSignal != null) _disconnectedSignal.UnRegister(OnServerDisconnected);
            if(_reloadSignal != null) _reloadSignal.UnRegister(OnApplicationReload);
            if(_mapChangedSignal != null) _mapChangedSignal.UnRegister(OnMapChanged);
            if(_cozyBarPressedSignal != null) _cozyBarPressedSignal.UnRegister(OnCozyBarPressed);
            if(_gameStateChangedSignal != null) _gameStateChangedSignal.UnRegister(OnGameStateChanged);
            if(_avatarChangeConfirmedSignal != null) _avatarChangeConfirmedSignal.UnRegister(SendMsgAvatarChanged);
                
            // Remove events
            if (SceneLoader != null)
            {
                SceneLoader.SceneChanged -= SceneLoaderOnSceneChanged;
            }

            // Clean up member variables
            _client = null;
            _neonSettings = null;
            _neonService = null;
            _dataService = null;
            _storageService = null;
            _mapChangedSignal = null;
            _requestJoin = null;
            _requestSpectate = null;
            _requestTeamChange = null;
            _requestLoadout = null;
            _sendChatMessage = null;
            _chatMessageReceivedSignal = null;
            _chatWindowToggledSignal = null;
            _sendChatWindowToggled = null;
            _sendMapVoteCandidateRequestSignal = null;
            _mapVotesUpdatedSignal = null;
            _sendMapVoteSignal = null;
            PostJoinRoomSignal = null;
            _joinedRoom = null;
            _leftRoom = null;
            _entitySpawned = null;
            _postEntitySpawned = null;
            _entityDespawned = null;
            _joinRequestGranted = null;
            _joinRequestDenied = null;
            _gameKillAward = null;
            _gameMedalAward = null;
            _spreeStarted = null;
            _spreeEnded = null;
            _pawnKilled = null;
            _playerDamaged = null;
            _localPlayerCreated = null;
            _localPlayerDestroyed = null;
            _basePlayerCreated = null;
            _basePlayerDestroyed = null;
            
            InputDevice = null;
            SceneLoader = null;
            PlayerCache = null;
            RoundStats = null;
            LoadoutChangedSignal = null;
            JumperHitSignal = null;
            AirstrikeStartedSignal = null;
            RoundStatsReceivedSignal = null;
            SpectateListChangedSignal = null;
            BountyAvailableSignal = null;
            BountyCompletedSignal = null;
            BountyLostSignal = null;
            PerkActivatedSignal = null;
            PickupSpawnScheduledSignal = null;
            PickupSpawnsCancelledSignal = null;
            PredictedProjectileSpawnedSignal = null;
            BombPickedUpSignal = null;
            BombDroppedSignal = null;
            BombScoredSignal = null;
            BombResetSignal = null;
            AvatarChangedMessageReceivedSignal = null;
            _avatarChangeConfirmedSignal = null;

            // Removing the same method from the AppDomain event undoes the constructor's
            // subscription, so the logger stops receiving global exceptions from this instance.
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledAppException;

        }

        /// <summary>
        /// Console commands are run locally and the same text is still sent as a chat message. The
        /// wire layout is a bool for whether a local player exists, a ushort player ID (0 when
        /// none), the text, and, only when there is no local player, the profile user ID as a
        /// ushort. That cast keeps just the low 16 bits, so user ID 70000 goes out as 4464. Chat is
        /// sent on the unreliable channel.
        /// </summary>
        private void SendChatMessage(string message)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
                return;
            }

            //Handle console inputs locally
            if (_game.Engine.IsCommandString(message))
            {
                _game.Engine.ExecuteCommand(message);
            }

            var w = _neonService.BeginMessage(MsgType.MsgPlayerChat);
            w.WriteBool(_game.LocalPlayer != null);
            w.WriteUInt16(_game.LocalPlayer == null ? (ushort) 0 : _game.LocalPlayer.PlayerID);
            w.WriteString(message);

            if (_game.LocalPlayer == null)
            {
                w.WriteUInt16((ushort)PlayerCache.UserData.Profile.UserID);
            }

            _neonService.EndMessage(w, QoSChannel.Unreliable);
        }
        
        /// <summary>
        /// Sends an empty request; the server's candidate list comes back through
        /// OnMapVoteCandidateResponse.
        /// </summary>
        private void SendMapVoteCandidateRequest()
        {
            if (_neonService != null)
            {
                var w = _neonService.BeginMessage(MsgType.MsgMapVoteCandidateRequest);
                _neonService.EndMessage(w);
            }
            else
            {
                _logger.LogError($"{nameof(_neonService)} is null");
            }
        }

        /// <summary>
        /// Silently skipped with no game or no local player. Here the player ID is written as an
        /// Int32, and the vote index is cast to a byte, so index 257 would go out as 1.
        /// </summary>
        private void SendMapVoteSignal(int voteIndex)
        {
            if (_game?.LocalPlayer != null)
            {
                var w = _neonService.BeginMessage(MsgType.MsgMapVote);
                w.WriteInt32(_game.LocalPlayer.PlayerID);
                w.WriteByte((byte)voteIndex);

                _neonService.EndMessage(w);
            }
        }

        /// <summary>
        /// Only a local player can announce that their chat window opened or closed; a missing game
        /// is logged but nothing else happens.
        /// </summary>
        private void SendChatWindowToggled(bool enabled)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
            }

            if (_game != null && _game.LocalPlayer != null)
            {
                var w = _neonService.BeginMessage(MsgType.MsgPlayerChatWindowToggled);
                w.WriteUInt16(_game.LocalPlayer.PlayerID);
                w.WriteBool(enabled);

                _neonService.EndMessage(w, QoSChannel.Unreliable);
            }
        }

        /// <summary>
        /// Both missing dependencies are logged before returning, so a log shows each one that is
        /// absent. The preferred team is packed into 4 bits, so only values 0 to 15 survive. Any
        /// rejoin state from the last join payload is dropped because this is a fresh join.
        /// </summary>
        private void RequestJoin(GameTeam preferredTeam)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
            }

            if (_neonService == null)
            {
                _logger.LogError("Neon service not injected");
            }

            if (_game == null || _neonService == null)
            {
                return;
            }

            _isRejoining = false;

            var w = _neonService.BeginMessage(MsgType.MsgJoinRequest);
            w.WriteBits((byte)preferredTeam, 4);

            _neonService.EndMessage(w);
        }

        /// <summary>
        /// The request carries no payload; the outcome arrives in OnSpectateRequestResponse, which
        /// clears the local player when approved.
        /// </summary>
        private void RequestSpectate()
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
            }

            if (_neonService == null)
            {
                _logger.LogError("Neon service not injected");
            }

            if (_game == null || _neonService == null)
            {
                return;
            }

            _logger.Log("Requesting spectate");

            var w = _neonService.BeginMessage(MsgType.MsgSpectateRequest);
            _neonService.EndMessage(w);
        }

        /// <summary>
        /// Needs a joined local player, since the message names the player by ID; the team is
        /// packed into 4 bits, as in RequestJoin.
        /// </summary>
        private void RequestTeamChange(GameTeam team)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
                return;
            }

            if (_game.LocalPlayer == null)
            {
                _logger.LogError("No local player assigned");
                return;
            }

            var w = _neonService.BeginMessage(MsgType.MsgTeamChange);
            w.WriteUInt16(_game.LocalPlayer.PlayerID);
            w.WriteBits((byte)team, 4);
            _neonService.EndMessage(w);
        }

        /// <summary>
        /// Requires a game with a local player. The loadout message is not sent while the local
        /// player's pawn facade reports IsGhosted; when no facade is found the request still goes
        /// out. The index is sent as one byte, so only 0 to 255 survive, and the unreliable channel
        /// is used.
        /// </summary>
        private void RequestLoadout(int loadoutIndex)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
            }

            if (_game != null && _game.LocalPlayer == null)
            {
                _logger.LogError("No local player assigned");
            }

            if (_game == null || _game.LocalPlayer == null)
            {
                return;
            }

            _logger.Log("ZalbenexClientService - Requesting loadout: " + loadoutIndex);

            bool localIsDead = false;

            if (_localPlayer != null)
            {
                var localFacade = GetPlayerFacade(_localPlayer.PlayerID);

                if (localFacade != null && !localIsDead)
                {
                    localIsDead = localFacade.IsGhosted;
                }
            }

            if (!localIsDead)
            {
                var w = _neonService.BeginMessage(MsgType.MsgLoadout);
                w.WriteUInt16(_game.LocalPlayer.PlayerID);
                w.WriteByte((byte)loadoutIndex);
                _neonService.EndMessage(w, QoSChannel.Unreliable);
            }
        }

        /// <summary>
        /// Called from OnCozyBarPressed; the message holds only the ready flag, and the server
        /// identifies the sender.
        /// </summary>
        private void SendMsgPlayerIsReadySet(bool isReady)
        {
            if (_game == null)
            {
                _logger.LogError("Game not initialized");
                return;
            }

            if (_neonService == null)
            {
                _logger.LogError("Neon service not injected");
                return;
            }

            var w = _neonService.BeginMessage(MsgType.MsgPlayerReady);
            w.WriteBool(isReady);
            _neonService.EndMessage(w);
        }

        /// <summary>
        /// Needs a live connection and a local player; the avatar ID is cast to ushort, keeping its
        /// low 16 bits.
        /// </summary>
        private void SendMsgAvatarChanged(int newAvatarID)
        {
            if (!Connected || LocalPlayer == null)
                return;
            
            var w = _neonService.BeginMessage(MsgType.MsgAvatarChanged);
            w.WriteUInt16(LocalPlayer.PlayerID);
            w.WriteUInt16((ushort)newAvatarID);
            _neonService.EndMessage(w);
        }
        
        /// <summary>
        /// Runs each frame: adds the frame's delta time to the accumulator, then runs whole fixed
        /// steps. The accumulator is capped at eight steps so a long stall cannot start a spiral of
        /// catch-up ticks; with a 0.02 s step the cap is 0.16 s, so a 0.5 s hitch runs 8 ticks and
        /// drops the rest. Leftover time below one step carries into the next frame.
        /// </summary>
        public void Tick()
        {
            if (_game == null)
            {
                return;
            }

            _fixedTickAccum += UnityEngine.Time.deltaTime;

            float timestep = _game.Timestep;
            float maxAccumTime = timestep * 8;

            // The cap also applies while disconnected, since time keeps accumulating without being
            // spent and would otherwise build up.
            if (_fixedTickAccum > maxAccumTime)
            {
                _fixedTickAccum = maxAccumTime;
            }

            //Only tick the game when the client is connected to the server
            //This is important because it can cause the game to broadcast messages, which will cause GameClient.cs to throw an exception
            if (_client != null && _client.Status == ConnectionStatus.Connected)
            {
                // The engine's clock is aligned to the service's network time before stepping, so
                // every tick in this frame sees the same network time.
                _game.Engine.NetworkTime = _neonService.NetworkTime;

                while (_fixedTickAccum >= timestep)
                {
                    // Each step is followed by the post-tick signal with the same timestep, so
                    // listeners run once per simulated step, not once per frame.
                    _game.Tick(timestep);
                    _postGameTickSignal.Fire(timestep);
                    _fixedTickAccum -= timestep;
                }
            }

            // Queued pickup schedules are held back until the service spawns facades, so early
            // schedules (such as those read in the join payload) are not lost; they are all fired
            // in queue order and the queue is cleared only on that branch.
            if (_neonService.SpawnFacades)
            {
                if (_queuedPickupSchedules.Count > 0)
                {
                    for (int i = 0; i < _queuedPickupSchedules.Count; i++)
                    {
                        QueuedPickupScheduleInfo info = _queuedPickupSchedules[i];
                        PickupSpawnScheduledSignal.Fire(info.ItemType, info.Pos, info.StartTime, info.ScheduleTime);
                    }
                }

                _queuedPickupSchedules.Clear();
            }
        }

        /// <summary>
        /// Debug drawing happens only with a live game and only when the client debug overlay
        /// setting is on.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (_game == null || !_neonSettings.DrawClientDebugOverlay)
            {
                return;
            }
            
            _game.DrawDebugOverlay();
        }

        /// <summary>
        /// Linear search of the current game's players; returns the first match, or null when there
        /// is no room or no player with that ID.
        /// </summary>
        public BasePlayerController GetPlayer(int playerID)
        {
            BasePlayerController player = null;

            if (_players != null && _players.Count > 0)
            {
                for (int i = 0; i < _players.Count; i++)
                {
                    if (_players[i].PlayerID == playerID)
                    {
                        player = _players[i];
                        break;
                    }
                }
            }

            return player;
        }

        /// <summary>
        /// Linear search of the tracked pawn facades by PlayerID; returns the first match or null.
        /// Bounties, jumper hits and loadout checks all look pawns up through here.
        /// </summary>
        public PawnFacade GetPlayerFacade(int playerID)
        {
            if (_pawnFacades != null)
            {
                for (int i = 0; i < _pawnFacades._list.Count; i++)
                {
                    if (_pawnFacades[i].PlayerID == playerID)
                    {
                        return _pawnFacades[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a new game for the room, then decodes the join payload in a fixed order: room ID,
        /// map ID, tickrate byte (0 to 255), an Int32 and a byte that are read and ignored, the
        /// pickup schedule list, room code, custom flag, the rejoin data for custom rooms, the
        /// spectator rule and the player cap. Any change to the server's layout must match this
        /// order exactly. Finally the round result is reset and PostJoinRoomSignal fires.
        /// </summary>
        void OnJoinedRoom(DataReader.ReaderState state, DataReader reader)
        {
            _game = new NorviRioCore(_dataService, _storageService, _client, InputDevice, _logger, new UnityDebugDrawer());

            // Prediction events are hooked before anything else so projectiles predicted by this
            // game get facades tracked in _predictedProjectileFacades.
            _game.OnPredictedProjectileCreated += OnPredictedProjectileCreated;
            _game.OnPredictedProjectileDestroyed += OnPredictedProjectileDestroyed;
            _game.OnPredictedProjectileReplaced += OnPredictedProjectileReplaced;

            _players = _game.Players.AsReadOnly();
            _pawns = _game.Pawns.AsReadOnly();

            // The reader is moved back to the saved state so decoding starts at the payload this
            // handler is meant to read.
            reader.SetState(state);
            RoomID = reader.ReadInt32();

            int mapID = reader.ReadInt32();

            int tickrate = reader.ReadByte();
            // The tickrate is applied before the config loads and before any Tick; clearing the
            // accumulator below keeps time carried over from an earlier room from producing a
            // burst of steps.
            _game.Tickrate = tickrate;

            _logger.Log("Received server tickrate: " + tickrate);

            _fixedTickAccum = 0f;

            _game.LoadConfig(mapID);

            reader.ReadInt32();
            reader.ReadByte();

            // Appends to the existing queue rather than replacing it, so schedules still queued
            // from before the join are kept.
            QueuedPickupScheduleInfo.DeserializeList(reader, _queuedPickupSchedules);

            _roomCode = reader.ReadString();
            _game.IsCustom = reader.ReadBool();

            // The rejoin flag exists on the wire only for custom rooms, and the 4-bit team only
            // when rejoining; reading them in any other case would shift every later field.
            if (_game.IsCustom)
            {
                _isRejoining = reader.ReadBool();

                if (_isRejoining)
                {
                    _rejoinTeam = (GameTeam)(byte)reader.ReadBits(4);
                }
            }

            _game.AllowSpectatorsPastSkirmish = reader.ReadBool();
            _maxPlayers = reader.ReadByte();

            // Marks the round result as unknown until OnRoundStatsReceived fills it in for this
            // room.
            RoundStats.RoundResult = RoundResult.Invalid;
            PostJoinRoomSignal.Fire();
        }

        /// <summary>
        /// Despawns the fake facade for the shot and drops its entry. If the shot was already
        /// replaced by the server's entity, its entry is gone and nothing happens.
        /// </summary>
        private void OnPredictedProjectileDestroyed(ProjectileEntity projectile)
        {
            if (_predictedProjectileFacades.ContainsKey(projectile.ShotSequence))
            {
                _predictedProjectileFacades[projectile.ShotSequence].OnEntityDespawned();
                _predictedProjectileFacades.Remove(projectile.ShotSequence);
            }
        }

        /// <summary>
        /// Spawns a facade for a locally predicted shot through the concrete NeonService and tracks
        /// it by shot sequence so a later replace or destroy can find it.
        /// </summary>
        private void OnPredictedProjectileCreated(ProjectileEntity projectile)
        {
            var facade = (_neonService as Source.Core.NeonService.NeonService).SpawnFakeProjectile(projectile);
            _predictedProjectileFacades.Add(projectile.ShotSequence, facade);

            PredictedProjectileSpawnedSignal.Fire(projectile);
        }

        /// <summary>
        /// Moves the predicted shot's facade onto the server's projectile and registers it with the
        /// service under the new entity, so the visual carries on without respawning. The entry is
        /// then removed, which stops a later destroy of the old prediction from despawning the
        /// reused facade.
        /// </summary>
        private void OnPredictedProjectileReplaced(ProjectileEntity oldProjectile, ProjectileEntity newProjectile)
        {
            if (_predictedProjectileFacades.ContainsKey(oldProjectile.ShotSequence))
            {
                var facade = _predictedProjectileFacades[oldProjectile.ShotSequence];
                facade.SetEntity(newProjectile);

                _neonService.RegisterFacade<IEntityFacade>(newProjectile, facade);
                _predictedProjectileFacades.Remove(oldProjectile.ShotSequence);
            }
        }

        /// <summary>
        /// Switches the running game to the new map; requires a joined room.
        /// </summary>
        private void OnMapChanged(int mapID)
        {
            _logger.Log($"Map Changed to {mapID}");
            _game.LoadMap(mapID);
        }

        /// <summary>
        /// Drops the per-room game and its views and forgets predicted shots. _localPlayerHasJoined
        /// is left as is here; OnServerDisconnected and OnApplicationReload reset it.
        /// </summary>
        void OnLeftRoom()
        {
            _game = null;
            _players = null;
            _pawns = null;
            _isRejoining = false;
            RoomID = 0;

            _predictedProjectileFacades.Clear();
        }

        /// <summary>
        /// Only GameEntity instances are registered with the running game; other networked entities
        /// are left to the service.
        /// </summary>
        void OnEntitySpawned(INetworkedEntity entity)
        {
            if (entity is GameEntity)
            {
                _game.Register(entity as GameEntity);
            }
        }

        /// <summary>
        /// Runs after the spawn is complete; the player controller this client owns becomes the
        /// local player used by loadout and ready requests.
        /// </summary>
        void OnPostEntitySpawned(INetworkedEntity entity)
        {
            if (entity is BasePlayerController)
            {
                BasePlayerController player = entity as BasePlayerController;

                if (player.IsOwner)
                {
                    _localPlayer = player;
                }
            }
        }

        /// <summary>
        /// Branches by entity type once the facade exists. An owned character also becomes the
        /// local pawn facade and fires the local-pawn signal before being added to the pawn list.
        /// Pickups announce their type and position, player controllers fire the player-created
        /// signal, and sentry robots join the robot list. Each entity takes the first matching
        /// branch only, so the order of these checks matters for types matching more than one.
        /// </summary>
        void OnPostFacadeSpawned(INetworkedEntity entity)
        {
            if (entity is CharacterEntity)
            {
                PawnFacade facade = _neonService.GetEntityFacade<PawnFacade>(entity);

                if ((entity as CharacterEntity).IsOwner)
                {
                    _localPlayerFacade = facade as PawnFacade;

                    if (_localPlayerFacade != null)
                    {
                        _localPlayerCreated.Fire(_localPlayerFacade);
                    }
                }

                _pawnFacades.Add(facade);
            }
            else if (entity is FlameEntity)
            {
                NeonFlameFacade flame = _neonService.GetEntityFacade<NeonFlameFacade>(entity);
            }
            else if (entity is PickupBase)
            {
                NeonPickupFacade facade = _neonService.GetEntityFacade<NeonPickupFacade>(entity);
                PickupBase pickup = (entity as PickupBase);
                SpawnItemType itemType = pickup.PickupType;

                _pickupSpawnedSignal.Fire(itemType, new Vector2(pickup.Position.X, pickup.Position.Y));
            }
            else if (entity is BasePlayerController)
            {
                PlayerFacade facade = _neonService.GetEntityFacade<PlayerFacade>(entity);

                if (facade != null)
                {
                    if (_basePlayerCreated != null)
                    {
                        _basePlayerCreated.Fire(facade);
                    }

                    _playerFacades.Add(facade);
                }
            }
            else if (entity is SentryRobotBase)
            {
                NeonRobotFacade facade = _neonService.GetEntityFacade<NeonRobotFacade>(entity);
                _robotFacades.Add(facade);
            }
        }

        /// <summary>
        /// Despawning a game entity destroys it in the running game; the projectile case only adds
        /// a log line.
        /// </summary>
        void OnEntityDespawned(INetworkedEntity entity)
        {
            if (entity is ProjectileEntity)
            {
                _logger.Log($"Despawning projectile " + entity.NetworkID);
            }

            if (entity is GameEntity)
            {
                (entity as GameEntity).Destroy();
            }
        }

        /// <summary>
        /// Mirrors OnPostFacadeSpawned for removal. When the owned character goes, the
        /// local-pawn-destroyed signal fires only if a local facade was set, and the field is
        /// cleared so the signal cannot fire twice.
        /// </summary>
        void OnEntityFacadeRemoved(INetworkedEntity entity)
        {
            //Remove Pawn Facade from list of facades
            if (entity is CharacterEntity)
            {
                PawnFacade facade = _neonService.GetEntityFacade<PawnFacade>(entity);

                if ((entity as CharacterEntity).IsOwner)
                {
                    if (_localPlayerFacade != null)
                    {
                        _localPlayerDestroyed.Fire();
                        _localPlayerFacade = null;
                    }
                }

                _pawnFacades.Remove(facade);
            }
            else if (entity is PickupBase)
            {
                NeonPickupFacade pickup = _neonService.GetEntityFacade<NeonPickupFacade>(entity);
            }
            else if (entity is BasePlayerController)
            {
                PlayerFacade facade = _neonService.GetEntityFacade<PlayerFacade>(entity);

                if (facade != null)
                {
                    if (_basePlayerDestroyed != null)
                    {
                        _basePlayerDestroyed.Fire(facade);
                    }

                    _playerFacades.Remove(facade);
                }
            }
            else if (entity is SentryRobotBase)
            {
                NeonRobotFacade facade = _neonService.GetEntityFacade<NeonRobotFacade>(entity);
                _robotFacades.Remove(facade);
            }
        }

        /// <summary>
        /// A full schedule list replaces the old one: listeners are told to cancel what they
        /// showed, the queue is emptied, then the new list is read in; Tick announces it once
        /// facades may spawn.
        /// </summary>
        void OnReceivedScheduledPickupSpawnList(DataReader reader)
        {
            PickupSpawnsCancelledSignal.Fire();
            _queuedPickupSchedules.Clear();

            QueuedPickupScheduleInfo.DeserializeList(reader, _queuedPickupSchedules);
        }

        /// <summary>
        /// Decodes the end-of-round summary into RoundStats. Tie wins over win, so isWin true with
        /// isTie true gives Tie. The profile's pre-round values, weapon types and bounties are
        /// copied into RoundStats before ProcessInventoryUpdates applies the round's rewards, so
        /// the "Previous" fields hold values from before the round; reversing that order would
        /// record the new values as old.
        /// </summary>
        void OnRoundStatsReceived(DataReader reader)
        {
            bool isWin = reader.ReadBool();
            bool isTie = reader.ReadBool();
            RoundStats.RoundResult = isTie ? RoundResult.Tie : (isWin ? RoundResult.Win : RoundResult.Lose);

            RoundStats.Kills = reader.ReadInt32();
            RoundStats.Deaths = reader.ReadInt32();
            RoundStats.Assists = reader.ReadInt32();
            RoundStats.Suicides = reader.ReadInt32();
            RoundStats.Medals = reader.ReadInt32();
            RoundStats.Score = reader.ReadInt32();
            RoundStats.Accuracy = reader.ReadInt32();
            RoundStats.BestKillStreak = reader.ReadInt32();
            RoundStats.ValorDelta = reader.ReadInt32();

            bool hadBounty = reader.ReadBool();
            bool killedBounty = reader.ReadBool();

            // Up to 255 inventory changes, each a path, a 2-bit type code and a value whose wire
            // form depends on the code.
            int inventoryUpdateCount = reader.ReadByte();
            InventoryUpdate[] updates = new InventoryUpdate[inventoryUpdateCount];

            for (int i = 0; i < updates.Length; i++)
            {
                string itemPath = reader.ReadString();
                uint typeCode = reader.ReadBits(2);

                object value;

                switch (typeCode)
                {
                    case 0:
                        value = reader.ReadInt32();
                        break;
                    case 1:
                        // Doubles on the wire are narrowed to float here.
                        value = (float)reader.ReadDouble();
                        break;
                    case 2:
                        value = reader.ReadString();
                        break;
                    // Type code 3 has no defined value: 0 is stored and an error is logged, and no
                    // extra bytes are read for it.
                    default:
                        value = 0;
                        _logger.LogError("Unexpected type code: {0} in item path: {1}", typeCode, itemPath);
                        break;
                }

                updates[i] = new InventoryUpdate
                {
                    Path = itemPath,
                    Amount = value,
                };
            }

            ProfileData profile = PlayerCache.UserData.Profile;

            RoundStats.HasBounty = hadBounty;
            RoundStats.KilledBounty = killedBounty;
            RoundStats.PreviousGold = profile.Gold;
            RoundStats.PreviousXP = profile.XP;
            RoundStats.PreviousLevelID = profile.LevelID;
            RoundStats.PreviousAverageMedals = profile.AverageMedals;
            RoundStats.PreviousAverageKills = profile.AverageKills;
            RoundStats.PreviousAverageScore = profile.AverageScore;
            RoundStats.PreviousAverageKillDeathRatio = profile.AverageKDRatio;
            RoundStats.PreviousAverageKillStreak = profile.AverageKillStreak;
            RoundStats.PreviousBestMedals = profile.BestMedals;
            RoundStats.PreviousBestKills = profile.BestKills;
            RoundStats.PreviousBestScore = profile.BestScore;
            RoundStats.PreviousBestKillDeathRatio = profile.BestKDRatio;
            RoundStats.PreviousBestKillStreak = profile.BestKillStreak;

            RecordOldWeaponTypes();
            RecordOldBounties();
            PlayerCache.ProcessInventoryUpdates(updates);

            RoundStatsReceivedSignal.Fire(RoundStats);
        }

        void OnPerkActivated(DataReader reader)
        {
            PerkActivatedSignal.Fire();
        }

        /// <summary>
        /// Snapshots each weapon type as a new object keyed by ID, so later profile changes do not
        /// alter the snapshot. Dictionary.Add throws if two weapon types share an ID.
        /// </summary>
        private void RecordOldWeaponTypes()
        {
            RoundStats.PreviousWeaponTypes = new Dictionary<int, PlayerWeaponType>();

            for (int i = 0; i < PlayerCache.UserData.WeaponTypes.Length; i++)
            {
                PlayerWeaponType weaponType = PlayerCache.UserData.WeaponTypes[i];

                RoundStats.PreviousWeaponTypes.Add(weaponType.ID, new PlayerWeaponType
                {
                    ID = weaponType.ID,
                    BluePrintsCollected = weaponType.BluePrintsCollected,
                    IsOwned = weaponType.IsOwned,
                    LevelID = weaponType.LevelID,
                    WeaponSelected = weaponType.WeaponSelected,
                    XP = weaponType.XP,
                });
            }
        }

        /// <summary>
        /// Snapshots the bounty slots as new objects for the round summary, keyed by each slot's
        /// ID; Dictionary.Add throws if two slots share that key.
        /// </summary>
        private void RecordOldBounties()
        {
            RoundStats.PreviousBounties = new Dictionary<int, BountySlot>();

            for (int i = 0; i < PlayerCache.UserData.BountySlots.Length; i++)
            {
                BountySlot bountySlot = PlayerCache.UserData.BountySlots[i];

                RoundStats.PreviousBounties.Add(bountySlot.ID, new BountySlot
                {
                    SlotID = bountySlot.SlotID,
                    ReadyBy = bountySlot.ReadyBy,
                    IsFull = bountySlot.IsFull,
                    IsDecrypting = bountySlot.IsDecrypting,
                    PackID = bountySlot.PackID,
                });
            }
        }

        /// <summary>
        /// Payload is the target player ID, a variable-length payout and a charge time. When the
        /// target has no pawn facade yet, a warning is logged, the stored target is left unchanged
        /// and no signal fires.
        /// </summary>
        void OnBountyAvailable(DataReader reader)
        {
            ushort targetPlayerId = reader.ReadUInt16();
            int payout = reader.ReadVarInt32();
            double chargeTime = reader.ReadDouble();

            PawnFacade playerFacade = GetPlayerFacade(targetPlayerId);

            if (playerFacade == null)
            {
                _logger.LogWarning("Tried to assign bounty but failed to find target player facade");
                return;
            }

            _bountyTarget = playerFacade;

            if (BountyAvailableSignal != null)
            {
                BountyAvailableSignal.Fire(playerFacade, payout, chargeTime);
            }
        }

        /// <summary>
        /// The message itself is empty; the completed bounty is reported as the target stored by
        /// the last BountyAvailable, which may be null if none arrived.
        /// </summary>
        void OnBountyCompleted(DataReader reader)
        {
            if (BountyCompletedSignal != null)
            {
                BountyCompletedSignal.Fire(_bountyTarget);
            }
        }

        void OnBountyLost(DataReader reader)
        {
            // The loss reason is a single bit, so only the first two status values can arrive.
            BountyLostStatus status = (BountyLostStatus)(byte)reader.ReadBits(1);

            if (BountyLostSignal != null)
            {
                BountyLostSignal.Fire(status);
            }
        }

        /// <summary>
        /// A denial carries a status byte and an approval carries the player ID the server
        /// assigned, which the game adopts as its local player. The joined flag is set after the
        /// granted signal fires, so listeners of that signal still read LocalPlayerHasJoined as
        /// false.
        /// </summary>
        void OnJoinRequestResponse(DataReader reader)
        {
            bool approved = reader.ReadBool();

            if (!approved)
            {
                JoinGameStatus message = (JoinGameStatus)reader.ReadByte();
                _joinRequestDenied.Fire(message);
                return;
            }

            ushort pinnedPlayerID = reader.ReadUInt16();
            _game.SetLocalPlayer(pinnedPlayerID);

            _joinRequestGranted.Fire(pinnedPlayerID);

            _localPlayerHasJoined = true;
        }

        void OnSpectateRequestResponse(DataReader reader)
        {
            bool approved = reader.ReadBool();

            if (!approved)
            {
                _spectateRequestDenied.Fire();
                return;
            }

            // Becoming a spectator clears the joined flag and the game's local player before
            // listeners hear of the grant.
            _localPlayerHasJoined = false;
            _game.ClearLocalPlayer();

            _spectateRequestGranted.Fire();
        }

        /// <summary>
        /// The first byte selects the award kind: kill awards carry a kill type, a variable count
        /// and bonus credits; medals carry a type and a count. Unknown kinds are logged and
        /// skipped.
        /// </summary>
        void OnGetAward(DataReader reader)
        {
            AwardMessageType awardType = (AwardMessageType)reader.ReadByte();

            switch (awardType)
            {
                case AwardMessageType.KillAward:
                    {
                        AwardKillType killType = (AwardKillType)reader.ReadByte();
                        int num = reader.ReadVarInt16();
                        short bonusCredits = reader.ReadInt16();

                        _gameKillAward.Fire(killType, num, bonusCredits);
                        break;
                    }

                case AwardMessageType.Medal:
                    {
                        AwardMedalType medalType = (AwardMedalType)reader.ReadByte();
                        int num = reader.ReadVarInt16();

                        _gameMedalAward.Fire(medalType, num);
                        break;
                    }

                default:
                    _logger.LogWarning("Unknown case found! AwardMessageType: {0}", awardType);
                    break;
            }
        }

        /// <summary>
        /// The spree bonus is sent as one byte, so it ranges from 0 to 255. A player ID not found
        /// in the game is passed on as null.
        /// </summary>
        void OnSpreeStarted(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            int spreeBonus = (int)reader.ReadByte();

            BasePlayerController player = _game.FindPlayerByID(playerID);
            _spreeStarted.Fire(player, spreeBonus);
        }

        /// <summary>
        /// The instigator ID is present only when flagged. All fields are read first, and the
        /// signal fires only while the client processes snapshots.
        /// </summary>
        void OnSpreeEnded(DataReader reader)
        {
            ushort victimPlayerID = reader.ReadUInt16();
            bool hasInstigator = reader.ReadBool();
            BasePlayerController victimPlayer = _game.FindPlayerByID(victimPlayerID);

            BasePlayerController instigatorPlayer = null;

            if (hasInstigator)
            {
                ushort instigatorPlayerID = reader.ReadUInt16();
                instigatorPlayer = _game.FindPlayerByID(instigatorPlayerID);
            }

            if(_client.ProcessSnapshots)
            {
                 _spreeEnded.Fire(victimPlayer, instigatorPlayer);
            }
        }

        /// <summary>
        /// Decodes a kill: victim, weapon, an optional projectile ID, a hit offset read with 0.01
        /// precision, then the optional instigator with their current streak. The streak stays 0
        /// with no instigator. The signal is sent only while snapshots are processed, but the whole
        /// payload is read either way.
        /// </summary>
        void OnPlayerKilled(DataReader reader)
        {
            ushort victimPlayerID = reader.ReadUInt16();
            int weaponID = reader.ReadInt32();
            uint? projectileID = null;

            bool hasProjectileID = reader.ReadBool();
            if (hasProjectileID)
            {
                projectileID = reader.ReadUInt32();
            }

            var offset = new Vector2(reader.ReadSingle(0.01f), reader.ReadSingle(0.01f));

            bool hasInstigator = reader.ReadBool();
            BasePlayerController victimPlayer = _game.FindPlayerByID(victimPlayerID);
            BasePlayerController instigatorPlayer = null;

            Weapon weapon = _dataService.GetWeapon(weaponID);
            ushort buildingStreak = 0;

            if (hasInstigator)
            {
                ushort instigatorPlayerID = reader.ReadUInt16();
                instigatorPlayer = _game.FindPlayerByID(instigatorPlayerID);
                buildingStreak = reader.ReadUInt16();
            }

            if(_client.ProcessSnapshots)
            {
                _pawnKilled.Fire(victimPlayer, instigatorPlayer, new KillInfo
                {
                    Weapon = weapon,
                    ProjectileID = projectileID,
                    InstigatorsKillStreak = buildingStreak,
                    Offset = offset
                });
            }
        }

        /// <summary>
        /// Looks up the projectile by network ID and plays its client-side explosion with the
        /// Expired cause; a projectile no longer present is ignored.
        /// </summary>
        void OnDestroyProjectile(DataReader reader)
        {
            uint projectileID = reader.ReadUInt32();
            ProjectileEntity projectileEntity = _game.Engine.FindByID<ProjectileEntity>(new NetworkEntityID(projectileID));

            if (projectileEntity != null)
            {
                projectileEntity.ClientExplodeProjectile(ProjectileExplodeCause.Expired, projectileEntity.CalculateNormalDirection(), true);
            }
        }

        /// <summary>
        /// Decodes damage taken: amount, a self-damage flag and the victim. The causing entity ID
        /// is present only when the damage was not self-inflicted, followed by an optional
        /// instigator and optional projectile data. The projectile's facade plays a hit effect
        /// unless its weapon penetrates. The damage signal fires only while snapshots are
        /// processed; with no game or no victim the handler stops early without reading the rest.
        /// </summary>
        void OnPlayerDamaged(DataReader reader)
        {
            ushort damageDealt = reader.ReadVarUInt16();
            bool damageDealtBySelf = reader.ReadBool();

            ushort victimID = reader.ReadUInt16();

            if (_game != null)
            {
                BasePlayerController victim = _game.FindPlayerByID(victimID);
                BasePlayerController instigator = null;

                if (victim == null)
                {
                    _logger.LogWarning("OnPlayerDamaged could not find victim (victim has possibly already been destroyed?)");
                    return;
                }

                GameEntity causer = null;

                if (!damageDealtBySelf)
                {
                    uint causerID = reader.ReadUInt32();
                    causer = _game.Engine.FindByID(new NetworkEntityID(causerID));
                }

                bool hasInstigator = reader.ReadBool();

                if (hasInstigator)
                {
                    ushort instigatorID = reader.ReadUInt16();
                    instigator = _game.FindPlayerByID(instigatorID);
                }

                bool isProjectile = reader.ReadBool();

                if (isProjectile)
                {
                    uint projectileID = reader.ReadUInt32();
                    float x = reader.ReadSingle(0.1f);
                    float y = reader.ReadSingle(0.1f);

                    ProjectileEntity projectile = _game.Engine.FindByID<ProjectileEntity>(new NetworkEntityID(projectileID));

                    if (projectile != null)
                    {
                        Vector2D offset = new Vector2D(x, y);
                        offset = projectile.Position;

                        ProjectileFacade facade = _neonService.GetEntityFacade<ProjectileFacade>(projectile);

                        if (facade != null && projectile.WeaponInfo != null && !projectile.WeaponInfo.IsPenetrating)
                        {
                            facade.PlayerHit(offset, projectile.CalculateNormalDirection());
                        }
                    }
                }

                if(_client.ProcessSnapshots)
                {
                    _playerDamaged.Fire(victim, instigator, causer, (int)damageDealt);
                }

            }
        }

        /// <summary>
        /// Logs the exception object when it is an Exception; otherwise a generic error is logged,
        /// since the object cannot be passed to LogException.
        /// </summary>
        private void OnUnhandledAppException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                _logger.LogException(e.ExceptionObject as Exception);
            }
            else
            {
                _logger.LogError("Unhandled / unknown exception was thrown!");
            }
        }

        /// <summary>
        /// On losing the server, the input device is detached from the game before the game is
        /// dropped, and the joined flag and room ID are reset; the player views and predicted shots
        /// are left for OnLeftRoom.
        /// </summary>
        private void OnServerDisconnected(ConnectionStatus obj, string message)
        {
            if (_game != null && _game.InputDevice != null)
            {
                _game.InputDevice = null;
            }

            _game = null;
            _localPlayerHasJoined = false;
            RoomID = 0;
        }

        private void OnApplicationReload(SceneLocation location)
        {
            _localPlayerHasJoined = false;
        }

        /// <summary>
        /// Decodes a pickup being collected: player, item type, position, boost flag and rotation,
        /// plus an optional respawn time. A respawn is queued with the local network time as its
        /// start, and Tick announces it. The despawn signal is flagged as local when the collector
        /// is this client's player.
        /// </summary>
        private void OnPickedUp(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            SpawnItemType type = (SpawnItemType)reader.ReadUInt16();

            float x = reader.ReadSingle(0.1f);
            float y = reader.ReadSingle(0.1f);
            Vector2 position = new Vector2(x, y);
            bool boost = reader.ReadBool();
            short rotation = reader.ReadInt16();

            bool hasScheduleEvent = reader.ReadBool();

            if (hasScheduleEvent)
            {
                double scheduleTime = reader.ReadDouble();
                _queuedPickupSchedules.Add(new QueuedPickupScheduleInfo { ItemType = type, Pos = position, StartTime = _neonService.NetworkTime, ScheduleTime = scheduleTime });
            }

            BasePlayerController player = _game.FindPlayerByID(playerID);
            _pickupDespawnSignal.Fire(new PickupDespawnInfo(player, type, (player == _game.LocalPlayer), position, rotation));
        }

        /// <summary>
        /// Player IDs not found in the game are passed to the bomb signals as null.
        /// </summary>
        private void OnBombPickedUp(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            BasePlayerController player = _game.FindPlayerByID(playerID);

            BombPickedUpSignal.Fire(player);
        }

        private void OnBombDropped(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            BasePlayerController player = _game.FindPlayerByID(playerID);

            BombDroppedSignal.Fire(player);
        }

        /// <summary>
        /// Explodes the bomb's facade when the entity and facade exist; the reset signal fires
        /// either way.
        /// </summary>
        private void OnBombReset(DataReader reader)
        {
            uint entityId = reader.ReadUInt32();
            INetworkedEntity entity = _client.FindEntityByID(new NetworkEntityID(entityId));

            if (entity != null)
            {
                BombPickupFacade bombFacade = _neonService.GetEntityFacade<BombPickupFacade>(entity);

                if (bombFacade != null)
                {
                    bombFacade.Explode();
                }
            }

            BombResetSignal.Fire();
        }

        private void OnBombScored(DataReader reader)
        {
            ushort playerId = reader.ReadUInt16();
            BasePlayerController player = _game.FindPlayerByID(playerId);

            BombScoredSignal.Fire(player);
        }

        /// <summary>
        /// IDs are passed on raw, without looking up the player.
        /// </summary>
        private void OnAvatarChanged(DataReader reader)
        {
            ushort playerId = reader.ReadUInt16();
            ushort avatarId = reader.ReadUInt16();

            AvatarChangedMessageReceivedSignal.Fire(playerId, avatarId);
        }

        /// <summary>
        /// Position and vertical velocity are read with 0.1 precision; the signal fires only when
        /// the player's pawn facade is found.
        /// </summary>
        private void OnJumperHit(DataReader reader)
        {
            ushort id = reader.ReadUInt16();
            float posX = reader.ReadSingle(0.1f);
            float posY = reader.ReadSingle(0.1f);
            float yVel = reader.ReadSingle(0.1f);

            PawnFacade playerFacade = GetPlayerFacade(id);

            if (playerFacade != null)
            {
                JumperHitSignal.Fire(playerFacade, new Vector2(posX, posY), yVel);
            }
        }

        /// <summary>
        /// The wire order is a registered flag, player ID, text and user name, then a user ID only
        /// for unregistered senders; the ID is read after the strings, so the two reads cannot be
        /// swapped. Registered senders are resolved to a player in the game, and unregistered ones
        /// get a null player.
        /// </summary>
        private void OnPlayerChat(DataReader reader)
        {
            bool registered = reader.ReadBool();
            ushort playerID = reader.ReadUInt16();
            string messageText = reader.ReadString();
            string userName = reader.ReadString();

            BasePlayerController player = registered ? _game.FindPlayerByID(playerID) : null;
            ushort userID = !registered ? reader.ReadUInt16() : (ushort)0;

            if (_chatMessageReceivedSignal != null)
            {
                _chatMessageReceivedSignal.Fire(player, userName, messageText, userID);
            }
        }

        /// <summary>
        /// Toggles from players not found in the game are dropped.
        /// </summary>
        private void OnPlayerChatWindowToggled(DataReader reader)
        {
            ushort playerID = reader.ReadUInt16();
            bool chatEnabled = reader.ReadBool();

            BasePlayerController player = _game.FindPlayerByID(playerID);

            if (_chatMessageReceivedSignal != null && player != null)
            {
                _chatWindowToggledSignal.Fire(player, chatEnabled);
            }
        }

        /// <summary>
        /// Holds the loadouts of several players: for each, a player ID and a variable-length count
        /// of weapon pairs, each pair resolved through the data service. One signal fires per
        /// player.
        /// </summary>
        private void OnPlayerLoadout(DataReader reader)
        {
            ushort playerCount = reader.ReadUInt16();

            for (int i = 0; i < playerCount; i++)
            {
                int playerID = reader.ReadUInt16();
                int loadoutCount = reader.ReadVarInt16();
                LoadoutInfo[] loadouts = new LoadoutInfo[loadoutCount];

                for (int k = 0; k < loadoutCount; k++)
                {
                    int weaponID = reader.ReadInt32();
                    int changedWeaponID = reader.ReadInt32();

                    Weapon weapon = _dataService.GetWeapon(weaponID);
                    Weapon changedWeapon = _dataService.GetWeapon(changedWeaponID);

                    loadouts[k] = new LoadoutInfo(weapon, changedWeapon);
                }

                LoadoutChangedSignal.Fire(playerID, loadouts);
            }
        }

        private void OnAirstrikeStarted(DataReader reader)
        {
            ushort playerId = reader.ReadUInt16();
            BasePlayerController player = _game.FindPlayerByID(playerId);

            AirstrikeStartedSignal.Fire(player);
        }

        /// <summary>
        /// Replaces the spectator names in place with the received list; a count of zero leaves it
        /// empty.
        /// </summary>
        private void OnSpectatorListUpdated(DataReader reader)
        {
            int specCount = reader.ReadVarUInt16();
            _spectatorNames.Clear();

            for (int i = 0; i < specCount; i++)
            {
                string name = reader.ReadString();
                _spectatorNames.Add(name);
            }

            if (SpectateListChangedSignal != null)
            {
                SpectateListChangedSignal.Fire(_spectatorNames);
            }
        }

        /// <summary>
        /// At most 255 candidates, each a map ID and a mode ID.
        /// </summary>
        private void OnMapVoteCandidateResponse(DataReader reader)
        {
            int mapCount = (int)reader.ReadByte();
            MapVoteCandidate[] candidates = new MapVoteCandidate[mapCount];

            for (int i = 0; i < candidates.Length; i++)
            {
                int mapId = reader.ReadInt32();
                int modeId = reader.ReadInt32();
                candidates[i] = new MapVoteCandidate { MapID = mapId, ModeID = modeId };
            }

            _mapVoteCandidateResponseSignal.Fire(candidates);
        }

        /// <summary>
        /// One byte per map, so each vote count ranges from 0 to 255.
        /// </summary>
        private void OnMapVotesUpdated(DataReader reader)
        {
            int mapCount = (int)reader.ReadByte();
            int[] updatedVotes = new int[mapCount];

            for (int i = 0; i < updatedVotes.Length; i++)
            {
                updatedVotes[i] = (int)reader.ReadByte();
            }

            _mapVotesUpdatedSignal.Fire(updatedVotes);
        }

        /// <summary>
        /// Only custom rooms track rejoining, and reaching GameOver ends the chance to rejoin.
        /// </summary>
        private void OnGameStateChanged(GameState newState)
        {
            if (!_game.IsCustom)
            {
                return;
            }

            if (newState == GameState.GameOver)
            {
                _isRejoining = false;
            }
        }

        /// <summary>
        /// Readiness can only change in a custom room during skirmish. The host always sends ready,
        /// while other players flip their current ready state, which needs a local player.
        /// </summary>
        private void OnCozyBarPressed()
        {
            if (_game == null || !_game.IsCustom || _game.GameMode.State != GameState.Skirmish)
            {
                return;
            }

            int userId = PlayerCache.UserData.Profile.UserID;

            if (_game.CustomGameHostUserID == userId)
            {
                SendMsgPlayerIsReadySet(true);
            }
            else if (_localPlayer != null)
            {
                SendMsgPlayerIsReadySet(!_localPlayer.IsReady);
            }
        }

        /// <summary>
        /// Leaving the gameplay scene forgets predicted shot facades so old shot sequences cannot
        /// match shots fired in the next game.
        /// </summary>
        private void SceneLoaderOnSceneChanged(string oldScene, string newScene)
        {
            if (oldScene == SceneNames.Gameplay)
            {
                if (_predictedProjectileFacades != null)
                {
                    _predictedProjectileFacades.Clear();
                }
            }
        }

        /// <summary>
        /// One pending pickup respawn: what item, where, the network time it was scheduled from,
        /// and the time it is due.
        /// </summary>
        private struct QueuedPickupScheduleInfo
        {
            public SpawnItemType ItemType;
            public Vector2 Pos;
            public double StartTime;
            public double ScheduleTime;

            /// <summary>
            /// Wire order is item type byte, start time, schedule time, then x and y read with 0.1
            /// precision.
            /// </summary>
            public static QueuedPickupScheduleInfo Deserialize(DataReader reader)
            {
                SpawnItemType itemType = (SpawnItemType)reader.ReadByte();
                double startTime = reader.ReadDouble();
                double scheduleTime = reader.ReadDouble();
                float x = reader.ReadSingle(0.1f);
                float y = reader.ReadSingle(0.1f);

                return new QueuedPickupScheduleInfo
                {
                    ItemType = itemType,
                    Pos = new Vector2(x, y),
                    StartTime = startTime,
                    ScheduleTime = scheduleTime
                };
            }

            /// <summary>
            /// A count byte (0 to 255) followed by that many entries, appended to outList without
            /// clearing it first.
            /// </summary>
            public static void DeserializeList(DataReader reader, List<QueuedPickupScheduleInfo> outList)
            {
                byte count = reader.ReadByte();

                for (int i = 0; i < count; i++)
                {
                    outList.Add(Deserialize(reader));
                }
            }
        }
    }
}
