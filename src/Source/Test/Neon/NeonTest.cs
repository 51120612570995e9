/*
 * Behaviour that connects to the Neon networking and game client signals and writes a log line for
 * many of the events they report. The injector fills the services and signals through the [Inject]
 * property setters. Initialize checks each one for null and registers one handler per signal, and
 * OnDestroy unregisters those same handlers and then drops every reference. Start turns on facade
 * spawning in the Neon service. The handlers only log or do nothing, so the SpawnFacades flag is
 * the only state outside this class that the shown code changes.
 */
using System.Collections;
using System.Collections.Generic;
using NorviRio.Core;
using NorviRio.Server;
using NeonUnityClient;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Server;
using UnityEngine;


namespace Source.Test.Neon
{
    /// <summary>
    /// Initialize from IInitialize is where handlers are added and OnDestroy is where they are
    /// removed. Both lists cover the same seventeen signal and handler pairs, so a signal added to
    /// one list must be added to the other too.
    /// </summary>
    public class NeonTest : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// Service references are set only by injection. Start reads _neonService directly, and
        /// OnDestroy clears all four.
        /// </summary>
        private INeonService _neonService;
        private IZalbenexClientService _gameClientService;
        private IZalbenexLoopbackService _loopbackService;
        private IAPIService _apiService;

        /// <summary>
        /// There is one field per signal. Each one backs an [Inject] property below and is the
        /// object that Register and UnRegister are called on.
        /// </summary>
        private ConnectedToServerSignal _connectedToServer;
        private ConnectionFailedSignal _connectionFailed;
        private DisconnectedSignal _disconnected;
        private JoinedRoomSignal _joinedRoom;
        private LeftRoomSignal _leftRoom;
        private EntitySpawnedSignal _entitySpawned;
        private EntityDespawnedSignal _entityDespawned;
        private PreEntitySnapshotReceivedSignal _preEntitySnapshotReceived;
        private EntitySnapshotReceivedSignal _entitySnapshotReceived;
        private ArenaLoadedSignal _arenaLoaded;
        private JoinRequestGrantedSignal _joinRequestGranted;
        private JoinRequestDeniedSignal _joinRequestDenied;
        private GameKillAwardSignal _gameKillAward;
        private GameMedalSignal _gameMedalAward;
        private SpreeStartedSignal _spreeStarted;
        private SpreeEndedSignal _spreeEnded;
        private PawnKilledSignal _pawnKilled;


        /// <summary>
        /// The injector writes through this setter. The getter returns the same field, so other
        /// code can read what was injected.
        /// </summary>
        [Inject]
        public INeonService NeonService
        {
            set => _neonService = value;
            get => _neonService;
        }
        
        [Inject]
        public IZalbenexClientService ClientService
        {
            set => _gameClientService = value;
            get => _gameClientService;
        }

        [Inject]
        public IZalbenexLoopbackService LoopbackService
        {
            set => _loopbackService = value;
            get => _loopbackService;
        }

        [Inject]
        public IAPIService APIService
        {
            set => _apiService = value;
            get => _apiService;
        }

        #region Neon

        /// <summary>
        /// Each handler's parameters must match what its signal passes. For example,
        /// ConnectionFailed passes a ConnectionStatus and a message string, which is what
        /// OnConnectionFailed takes.
        /// </summary>
        [Inject]
        public ConnectedToServerSignal ConnectedToServer
        {
            set => _connectedToServer = value;
            get => _connectedToServer;
        }
        
        [Inject]
        public ConnectionFailedSignal ConnectionFailed
        {
            set => _connectionFailed = value;
            get => _connectionFailed;
        }
        
        [Inject]
        public DisconnectedSignal Disconnected
        {
            set => _disconnected = value;
            get => _disconnected;
        }

        [Inject]
        public JoinedRoomSignal JoinedRoom
        {
            set => _joinedRoom = value;
            get => _joinedRoom;
        }

        [Inject]
        public LeftRoomSignal LeftRoom
        {
            set => _leftRoom = value;
            get => _leftRoom;
        }

        [Inject]
        public EntitySpawnedSignal EntitySpawned
        {
            set => _entitySpawned = value;
            get => _entitySpawned;
        }

        [Inject]
        public EntityDespawnedSignal EntityDespawned
        {
            set => _entityDespawned = value;
            get => _entityDespawned;
        }

        /// <summary>
        /// This signal carries the entity, its previous state and its incoming state, which are the
        /// three arguments OnPreEntitySnapshotReceived takes.
        /// </summary>
        [Inject]
        public PreEntitySnapshotReceivedSignal PreEntitySnapshotReceived
        {
            set => _preEntitySnapshotReceived = value;
            get => _preEntitySnapshotReceived;
        }

        [Inject]
        public EntitySnapshotReceivedSignal EntitySnapshotReceived
        {
            set => _entitySnapshotReceived = value;
            get => _entitySnapshotReceived;
        }

        #endregion

        #region Client/Loopback Service

        /// <summary>
        /// These client and loopback signals are checked and registered in Initialize alongside the
        /// Neon ones, and are also unregistered in OnDestroy.
        /// </summary>
        [Inject]
        public ArenaLoadedSignal ArenaLoaded
        {
            set => _arenaLoaded = value;
            get => _arenaLoaded;
        }

        [Inject]
        public JoinRequestGrantedSignal JoinRequestGranted
        {
            set => _joinRequestGranted = value;
            get => _joinRequestGranted;
        }

        [Inject]
        public JoinRequestDeniedSignal JoinRequestDenied
        {
            set => _joinRequestDenied = value;
            get => _joinRequestDenied;
        }

        [Inject]
        public GameKillAwardSignal GameKillAward
        {
            set => _gameKillAward = value;
            get => _gameKillAward;
        }

        [Inject]
        public GameMedalSignal GameMedalAward
        {
            set => _gameMedalAward = value;
            get => _gameMedalAward;
        }

        [Inject]
        public SpreeStartedSignal SpreeStarted
        {
            set => _spreeStarted = value;
            get => _spreeStarted;
        }
        
        [Inject]
        public SpreeEndedSignal SpreeEnded
        {
            set => _spreeEnded = value;
            get => _spreeEnded;
        }

        /// <summary>
        /// The property is named PlayerKilled but holds a PawnKilledSignal. It drives
        /// OnPlayerKilled, which receives the victim, the instigator and a KillInfo.
        /// </summary>
        [Inject]
        public PawnKilledSignal PlayerKilled
        {
            set => _pawnKilled = value;
            get => _pawnKilled;
        }

        #endregion
        
        
        /// <summary>
        /// Each missing reference is reported with an error that names it. The Neon group logs
        /// through LogError and the client group through Logger.LogError.
        /// </summary>
        public void Initialize()
        {
            // None of these checks returns, so a missing reference is only reported, and the
            // method still goes on to the Register calls below.
            if (_neonService == null)
            {
                LogError("Neon Service not injected");
            }
            if (_gameClientService == null)
            {
                LogError("Client Service not injected");
            }
            if (_loopbackService == null)
            {
                LogError("Loopback Service not injected");
            }
            if (_apiService == null)
            {
                LogError("API Service not injected");
            }
            
            if (_connectedToServer == null)
            {
                LogError("ConnectedToServer signal not injected");
            }

            if (_connectionFailed == null)
            {
                LogError("ConnectionFailed signal not injected");
            }
            
            if (_disconnected == null)
            {
                LogError("Disconnected signal not injected");
            }

            if (_joinedRoom == null)
            {
                LogError("JoinedRoom signal not injected");
            }

            if (_leftRoom == null)
            {
                LogError("LeftRoom signal not injected");
            }        
            
            if (_entitySpawned == null)
            {
                LogError("EntitySpawned signal not injected");
            }
            
            if (_entityDespawned == null)
            {
                LogError("EntityDespawned signal not injected");
            }
            
            if (_preEntitySnapshotReceived == null)
            {
                LogError("PreEntitySnapshotReceived signal not injected");
            }
            
            if (_entitySnapshotReceived == null)
            {
                LogError("EntitySnapshotReceived signal not injected");
            }

            if (_arenaLoaded == null)
            {
                Logger.LogError("ArenaLoadedSignal not injected");
            }
            if (_joinRequestGranted == null)
            {
                Logger.LogError("JoinRequestGrantedSignal not injected!");
            }      
            
            if (_joinRequestDenied == null)
            {
                Logger.LogError("JoinRequestDeniedSignal not injected!");
            }
            
            if (_gameKillAward == null)
            {
                Logger.LogError("GameKillAwardSignal not injected");
            }
            
            if (_gameMedalAward == null)
            {
                Logger.LogError("GameMedalSignal not injected");
            }

            if (_spreeStarted == null)
            {
                Logger.LogError("SpreeStartedSignal not injected!");
            }      
            
            if (_spreeEnded == null)
            {
                Logger.LogError("SpreeEndedSignal not injected!");
            }        
            
            if (_pawnKilled == null)
            {
                Logger.LogError("PawnKilledSignal not injected!");
            }
            
            // Registration comes after all the checks, so every missing reference has already been
            // logged before any handler is added. Each call here has a matching UnRegister in
            // OnDestroy.
            _connectedToServer.Register(OnConnectedToServer);
            _connectionFailed.Register(OnConnectionFailed);
            _disconnected.Register(OnDisconnected);
            _joinedRoom.Register(OnJoinedRoom);
            _leftRoom.Register(OnLeftRoom);
            _entitySpawned.Register(OnEntitySpawned);
            _entityDespawned.Register(OnEntityDespawned);
            _preEntitySnapshotReceived.Register(OnPreEntitySnapshotReceived);
            _entitySnapshotReceived.Register(OnEntitySnapshotReceived);
            _arenaLoaded.Register(OnArenaLoaded);
            _joinRequestGranted.Register(OnJoinRequestGranted);
            _joinRequestDenied.Register(OnJoinRequestDenied);
            _gameKillAward.Register(OnGotKillAward);
            _gameMedalAward.Register(OnGotMedal);
            _spreeStarted.Register(OnSpreeStarted);
            _spreeEnded.Register(OnSpreeEnded);
            _pawnKilled.Register(OnPlayerKilled);
        }

        /// <summary>
        /// Unity runs a Start that returns IEnumerator as a coroutine. This one enables facade
        /// spawning on the Neon service and then waits one second of scaled game time before the
        /// coroutine ends.
        /// </summary>
        IEnumerator Start()
        {
            _neonService.SpawnFacades = true;
            yield return new WaitForSeconds(1f);
        }
        
        #region Clean Up

        /// <summary>
        /// The base OnDestroy runs first, and then the registrations made in Initialize are undone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Each signal is checked for null before UnRegister because injection may have left it
            // unset, the same case that Initialize only logs.
            if (_connectedToServer != null)
            {
                _connectedToServer.UnRegister(OnConnectedToServer);
            }
            
            if (_connectionFailed != null)
            {
                _connectionFailed.UnRegister(OnConnectionFailed);
            }
            
            if (_disconnected != null)
            {
                _disconnected.UnRegister(OnDisconnected);
            }
            
            if (_joinedRoom != null)
            {
                _joinedRoom.UnRegister(OnJoinedRoom);
            }
            
            if (_leftRoom != null)
            {
                _leftRoom.UnRegister(OnLeftRoom);
            }        
            
            if (_entitySpawned != null)
            {
                _entitySpawned.UnRegister(OnEntitySpawned);
            }
            
            if (_entityDespawned != null)
            {
                _entityDespawned.UnRegister(OnEntityDespawned);
            }
            
            if (_preEntitySnapshotReceived != null)
            {
                _preEntitySnapshotReceived.UnRegister(OnPreEntitySnapshotReceived);
            }
            
            if (_entitySnapshotReceived != null)
            {
                _entitySnapshotReceived.UnRegister(OnEntitySnapshotReceived);
            }

            if (_arenaLoaded != null)
            {
                _arenaLoaded.UnRegister(OnArenaLoaded);
            }
            
            if (_joinRequestGranted != null)
            {
                _joinRequestGranted.UnRegister(OnJoinRequestGranted);
            }
            
            if (_joinRequestDenied != null)
            {
                _joinRequestDenied.UnRegister(OnJoinRequestDenied);
            }

            if (_gameKillAward != null)
            {
                _gameKillAward.UnRegister(OnGotKillAward);
            }
            
            if (_gameMedalAward != null)
            {
                _gameMedalAward.UnRegister(OnGotMedal);
            }

            if (_spreeStarted != null)
            {
                _spreeStarted.UnRegister(OnSpreeStarted);
            }
            
            if (_spreeEnded != null)
            {
                _spreeEnded.UnRegister(OnSpreeEnded);
            }
            
            if (_pawnKilled != null)
            {
                _pawnKilled.UnRegister(OnPlayerKilled);
            }
            
            // After unregistering, every field is set to null, so this behaviour no longer holds
            // the services or signals, and any later read of these fields gets null.
            _neonService = null;
            _gameClientService = null;
            _loopbackService = null;
            _apiService = null;
            _connectedToServer = null;
            _connectionFailed = null;
            _disconnected = null;
            _joinedRoom = null;
            _leftRoom = null;
            _entitySpawned = null;
            _entityDespawned = null;
            _preEntitySnapshotReceived = null;
            _entitySnapshotReceived = null;
            _arenaLoaded = null;
            _joinRequestGranted = null;
            _joinRequestDenied = null;
            _gameKillAward = null;
            _gameMedalAward = null;
            _spreeStarted = null;
            _spreeEnded = null;
            _pawnKilled = null;
        }
        
        #endregion

        #region API

        /// <summary>
        /// A log line is written only when response.Success is true, so a failed response produces
        /// no output.
        /// </summary>
        private void OnAPIResponse(Response response)
        {
            if (response.Success)
            {
                Log("Connected to API");
            }
        }

        #endregion

        #region NeonService

        private void OnConnectedToServer()
        {
            Log("Connected to server!");
        }

        /// <summary>
        /// The status fills {0} and the message fills {1} in the error line.
        /// </summary>
        private void OnConnectionFailed(ConnectionStatus status, string message)
        {
            LogError("Failed to connect: {0}, {1}", status, message);
        }

        /// <summary>
        /// This is logged as a warning and only the status is passed, so the message argument is
        /// not written out.
        /// </summary>
        private void OnDisconnected(ConnectionStatus status, string message)
        {
            LogWarning("Disconnected from server: {0}", status);
        }

        /// <summary>
        /// The reader state and reader come from the signal, but neither is read; only a fixed line
        /// is logged.
        /// </summary>
        private void OnJoinedRoom(DataReader.ReaderState state, DataReader reader)
        {
            Log("Joined room");
        }

        private void OnArenaLoaded()
        {
        }

        private void OnLeftRoom()
        {
            Log("Left room");
        }

        /// <summary>
        /// The entity and snapshot handlers take their signal arguments but do nothing with them.
        /// They are still registered in Initialize and removed in OnDestroy.
        /// </summary>
        private void OnEntitySpawned(INetworkedEntity entity)
        {
        }

        private void OnEntityDespawned(INetworkedEntity entity)
        {
        }

        private void OnPreEntitySnapshotReceived(INetworkedEntity entity, ISerializable prevState, ISerializable newState)
        {
        }

        private void OnEntitySnapshotReceived(INetworkedEntity entity)
        {
            
        }
        
        #endregion

        #region Client Service

        /// <summary>
        /// The local player ID is formatted into the line, so a grant for player 3 logs "Join
        /// request granted. LocalPlayerID: 3".
        /// </summary>
        private void OnJoinRequestGranted(int localPlayerID)
        {
            Log("Join request granted. LocalPlayerID: {0}", localPlayerID);
        }
        
        /// <summary>
        /// The status is joined by string concatenation, so its ToString text appears after the
        /// colon.
        /// </summary>
        private void OnJoinRequestDenied(JoinGameStatus status)
        {
            LogWarning("Join request denied: " + status);
        }

        /// <summary>
        /// This reads player.Name, so the player passed must not be null. A player named "A" with
        /// killStreak 5 logs "A started spree with kills: 5".
        /// </summary>
        private void OnSpreeStarted(BasePlayerController player, int killStreak)
        {
            Log("{0} started spree with kills: {1}", player.Name, killStreak);
        }
        
        /// <summary>
        /// victim.Name is read on both paths. When instigator is null, only the victim is named and
        /// the method returns early; otherwise the instigator is named first, as in "B ended A's
        /// spree".
        /// </summary>
        private void OnSpreeEnded(BasePlayerController victim, BasePlayerController instigator)
        {
            if (instigator == null)
            {
                Log("Player {0}'s spree ended", victim.Name);
                return;
            }
            Log("{0} ended {1}'s spree", instigator.Name, victim.Name);
        }

        /// <summary>
        /// The argument order differs from the placeholder order: {0} is killType, {1} is victimID
        /// and {2} is score. So score 100 against victim 7 logs "AWARD &lt;type&gt; VictimID: 7
        /// +100".
        /// </summary>
        private void OnGotKillAward(AwardKillType killType, int score, int victimID)
        {
            Log("AWARD {0} VictimID: {1} +{2}", killType, victimID, score);
        }
        
        /// <summary>
        /// The line starts with Time.time, the seconds since the game started at the current frame,
        /// which lets medal lines be placed in time relative to one another.
        /// </summary>
        private void OnGotMedal(AwardMedalType medal, int score)
        {
            Log("{0} MEDAL {1} +{2}", Time.time, medal, score);
        }
        
        private void OnPlayerKilled(BasePlayerController victim, BasePlayerController instigator, KillInfo info)
        {
        }

        #endregion

    }
}
