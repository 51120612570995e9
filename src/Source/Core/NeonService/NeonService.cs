/*
 * Connects the game client to a real-time game server and mirrors the server's networked entities
 * as local facade objects. Connect tokens come from the web API, from matchmaking, from a loopback
 * service or, when the build overrides the server, from the loopback service with the configured
 * address. Client events are relayed as signals, and each entity's spawn, snapshot and despawn are
 * forwarded to the facade stored under its network ID in one shared dictionary. Tick must run
 * every frame to pump the client's message queue and advance network time. Facade spawning stays
 * off from the start of each connection until SpawnFacades is set back to true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net;
using NorviRio.Core;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.Connectivity;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.Game;
using Source.Game.Objects.GameMode;
using Source.Game.Objects.Projectiles;
using Source.Game.Signals;
using UnityEngine;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Service that owns the GameClient's event subscriptions and the facade map; it is also ticked
    /// and disposed by its container.
    /// </summary>
    public sealed class NeonService : INeonService, ITickable, IDisposable
    {
        [Inject] MatchmakingService MatchmakingService { get; set; }

        private NeonSettings _neonSettings;

        private GameClient _client;

        private ISBMLog _logger;

        private ISceneLoader _sceneLoader;

        /// <summary>
        /// Live facades keyed by entity network ID, compared through NetworkEntityComparer.
        /// Snapshot and despawn callbacks only reach facades stored here.
        /// </summary>
        private Dictionary<NetworkEntityID, IEntityFacade> _spawnedFacades;

        private ProjectilePool _projectilePool;

        private GameModeFacade _gameModeFacade;

        /// <summary>
        /// Gate for creating facades from the manifest. Connect clears it, and the SpawnFacades
        /// setter turns it back on and creates the facades that are missing.
        /// </summary>
        private bool _spawnFacades = true;

        private readonly IZalbenexLoopbackService _loopbackService;
        private BuildSettings _buildSettings;
        private readonly IClientAPIService _apiService;
        private readonly IDataService _dataService;

        /// <summary>
        /// Runs for the service's lifetime; Tick reads it to get real elapsed seconds between
        /// frames.
        /// </summary>
        private Stopwatch _stopwatch;
        /// <summary>
        /// Stopwatch reading, in seconds, at the previous Tick. It starts at construction time, so
        /// the first delta is the time since the service was built.
        /// </summary>
        private double _lastUpdate;

        /// <summary>
        /// Pending callers for web requests. Each is cleared after its response is handled, so a
        /// non-null value means a request is still in flight.
        /// </summary>
        private ResponseHandler<JoinGameResponse> _requestGameServerCallback;
        private ResponseHandler<CreateGameResponse> _createCustomGameCallback;
        /// <summary>
        /// Parameters of the pending custom game, kept so the response handler can fire the
        /// connecting signal with its mode and map IDs.
        /// </summary>
        private CustomGameParameters _customGameParams;
        
        /// <summary>
        /// Passed as an int, so the value is 10, when the override path asks the loopback service
        /// for a token.
        /// </summary>
        private const double JoinTimeout = 10.0;

        private ConnectedToServerSignal _connectedToServerSignal;
        private ConnectionFailedSignal _connectionFailedSignal;
        private DisconnectedSignal _disconnectedSignal;
        private ReconnectingSignal _reconnectingSignal;
        private ReconnectedSignal _reconnectedSignal;
        private JoinedRoomSignal _joinedRoomSignal;
        private LeftRoomSignal _leftRoomSignal;
        private EntitySpawnedSignal _entitySpawnedSignal;
        private PostFacadeSpawnedSignal _postFacadeSpawnedSignal;
        private PostEntitySpawnedSignal _postEntitySpawnedSignal;
        private EntityDespawnedSignal _entityDespawnedSignal;
        private EntityFacadeRemovedSignal _entityFacadeRemovedSignal;
        private PreEntitySnapshotReceivedSignal _preEntitySnapshotReceivedSignal;
        private EntitySnapshotReceivedSignal _entitySnapshotReceivedSignal;
        private ApplicationReloadSignal _reloadSignal;
        private ApplicationPausedSignal _pauseSignal;
        private ToggleNetworkMonitorSignal _toggleNetworkMonitorSignal;

        private ConnectingToGameSignal _connectingToGameSignal;
        private ConnectingToGameFailedSignal _connectingToGameFailedSignal;
        private RequestingGameSignal _requestingGameSignal;

        /// <summary>
        /// Passes straight through to the client and throws InvalidOperationException instead of
        /// returning a default when no client was injected.
        /// </summary>
        public bool ProcessSnapshots
        {
            get
            {
                if (_client == null) throw new InvalidOperationException("Neon client was not injected");

                return _client.ProcessSnapshots;
            }
            set
            {
                if (_client == null) throw new InvalidOperationException("Neon client was not injected");

                _client.ProcessSnapshots = value;
            }
        }

        public bool SpawnFacades
        {
            get { return _spawnFacades; }
            // Going from false to true sets the flag before SpawnAllFacades, because
            // SpawnEntityFacade returns null while the flag is off. Network time is then resynced.
            // Any other change just stores the value and creates nothing.
            set
            {
                if (_spawnFacades == false && value == true)
                {
                    _spawnFacades = true;
                    SpawnAllFacades();
                    _client.UpdateNetworkTime();
                }
                
                _spawnFacades = value;
            }
        }

        public double NetworkTime
        {
            get
            {
                if (_client == null) throw new InvalidOperationException("Neon client was not injected");

                return _client.NetworkTime;
            }
        }

        /// <summary>
        /// Missing dependencies are logged, not thrown, so construction always completes. Later
        /// calls then guard on null, throw, or, in places, dereference without a check.
        /// </summary>
        public NeonService(GameClient client, ISBMLog logger, NeonSettings neonSettings,
             ConnectedToServerSignal connectedToServerSignal, ConnectionFailedSignal connectionFailedSignal,
             DisconnectedSignal disconnectedSignal, JoinedRoomSignal joinedRoomSignal,
             LeftRoomSignal leftRoomSignal, EntitySpawnedSignal entitySpawnedSignal,
             EntityDespawnedSignal entityDespawnedSignal, EntityFacadeRemovedSignal entityFacadeRemovedSignal, 
             PostEntitySpawnedSignal postEntitySpawnedSignal, PostFacadeSpawnedSignal postFacadeSpawnedSignal,
             PreEntitySnapshotReceivedSignal preEntitySnapshotReceivedSignal,
             EntitySnapshotReceivedSignal entitySnapshotReceivedSignal, ApplicationReloadSignal reloadSignal,
             ApplicationPausedSignal pauseSignal,
             ISceneLoader sceneLoader,
             ToggleNetworkMonitorSignal toggleNetworkMonitorSignal, ProjectilePool projectilePool,
             ReconnectingSignal reconnectingSignal, ReconnectedSignal reconnectedSignal, IZalbenexLoopbackService loopbackService, BuildSettings buildSettings,
             IClientAPIService apiService, IDataService dataService, GameModeFacade gameModeFacade,
             ConnectingToGameSignal connectingToGameSignal, ConnectingToGameFailedSignal connectingToGameFailedSignal, RequestingGameSignal requestingGameSignal)
        {
            _logger = logger;
            _sceneLoader = sceneLoader;
            _client = client;
            _neonSettings = neonSettings;
            _gameModeFacade = gameModeFacade;
            _projectilePool = projectilePool;
            _loopbackService = loopbackService;
            _buildSettings = buildSettings;
            _apiService = apiService;
            _dataService = dataService;

            _connectedToServerSignal = connectedToServerSignal;
            _connectionFailedSignal = connectionFailedSignal;
            _disconnectedSignal = disconnectedSignal;
            _reconnectingSignal = reconnectingSignal;
            _reconnectedSignal = reconnectedSignal;
            _joinedRoomSignal = joinedRoomSignal;
            _leftRoomSignal = leftRoomSignal;
            _entitySpawnedSignal = entitySpawnedSignal;
            _entityDespawnedSignal = entityDespawnedSignal;
            _entityFacadeRemovedSignal = entityFacadeRemovedSignal;
            _postEntitySpawnedSignal = postEntitySpawnedSignal;
            _postFacadeSpawnedSignal = postFacadeSpawnedSignal;
            _preEntitySnapshotReceivedSignal = preEntitySnapshotReceivedSignal;
            _entitySnapshotReceivedSignal = entitySnapshotReceivedSignal;
            _reloadSignal = reloadSignal;
            _pauseSignal = pauseSignal;
            _toggleNetworkMonitorSignal = toggleNetworkMonitorSignal;

            _connectingToGameSignal = connectingToGameSignal;
            _connectingToGameFailedSignal = connectingToGameFailedSignal;
            _requestingGameSignal = requestingGameSignal;

            // Uses the custom comparer so that IDs match by their Value field alone.
            _spawnedFacades = new Dictionary<NetworkEntityID, IEntityFacade>(new NetworkEntityComparer());

            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            // Sets the baseline for the first Tick delta.
            _lastUpdate = _stopwatch.Elapsed.TotalSeconds;


            if (_client == null)
            {
                _logger.LogError("Neon Client not injected");
            }

            if (neonSettings == null)
            {
                _logger.LogError("Neon settings asset not injected");
            }

            if (_connectedToServerSignal == null)
            {
                _logger.LogError("Connected to server signal not injected");
            }

            if (_connectionFailedSignal == null)
            {
                _logger.LogError("Connection failed signal not injected");
            }

            if (_disconnectedSignal == null)
            {
                _logger.LogError("Disconnected signal not injected");
            }

            if (_joinedRoomSignal == null)
            {
                _logger.LogError("Joined room signal not injected");
            }

            if (_leftRoomSignal == null)
            {
                _logger.LogError("Left room signal not injected");
            }

            if (_entitySpawnedSignal == null)
            {
                _logger.LogError("Entity spawned signal not injected");
            }

            if (_entityDespawnedSignal == null)
            {
                _logger.LogError("Entity despawned signal not injected");
            }
            
            if (_entityFacadeRemovedSignal == null)
            {
                _logger.LogError("Entity facade removed signal not injected");
            }

            if (_postEntitySpawnedSignal == null)
            {
                _logger.LogError("Post entity spawned signal not injected");
            }

            if (_postFacadeSpawnedSignal == null)
            {
                _logger.LogError("Post facade spawned signal not injected");
            }

            if (_preEntitySnapshotReceivedSignal == null)
            {
                _logger.LogError("Pre entity snapshot received signal not injected");
            }

            if (_entitySnapshotReceivedSignal == null)
            {
                _logger.LogError("Entity snapshot received signal not injected");
            }
            
            if (_toggleNetworkMonitorSignal != null)
            {
                _toggleNetworkMonitorSignal.Register(OnNetworkMonitorToggled);
            }
            else
            {
                _logger.LogError("Toggle Network Monitor signal failed to be installed into Neon Service");
            }

            // The network simulator settings and the entity manifest are applied only when both
            // the client and the settings exist.
            if (client != null && neonSettings != null)
            {
                client.Simulator.Enabled = neonSettings.ClientNetworkSim.Enabled;
                client.Simulator.BaseLatency = neonSettings.ClientNetworkSim.BaseLatency;
                client.Simulator.PingJitter = neonSettings.ClientNetworkSim.LatencyVariance;
                client.Simulator.PacketLoss = neonSettings.ClientNetworkSim.PacketLoss;
                client.Simulator.PacketDuplication = neonSettings.ClientNetworkSim.PacketDuplication;

                client.LogSnapshots = neonSettings.LogSnapshots;

                if (neonSettings.EntityManifestFile == null)
                {
                    _logger.LogError("No entity manifest file assigned to Neon settings!");
                }
                else
                {
                    // The manifest text is loaded into the client's entity table so it can resolve
                    // entity types. If the file is missing, the table is left as it is.
                    client.EntityTable.LoadTypes(neonSettings.EntityManifestFile.text);
                }

                if (neonSettings.EntityManifestAsset == null)
                {
                    _logger.LogError("No entity manifest asset assigned to Neon settings!");
                }
            }

            // These subscriptions must be matched one for one by the removals in Dispose.
            if (_client != null)
            {
                _client.OnConnected += OnConnectedToServer;
                _client.OnConnectionFailed += OnConnectionFailed;
                _client.OnDisconnected += OnDisconnected;
                _client.OnJoinedRoom += OnJoinedRoom;
                _client.OnLeftRoom += OnLeftRoom;
                _client.OnEntitySpawned += OnEntitySpawned;
                _client.OnEntityDespawned += OnEntityDespawned;
                _client.OnPostEntitySpawned += OnPostEntitySpawned;
                _client.OnPreSnapshotReceived += OnPreSnapshotReceived;
                _client.OnEntitySnapshotReceived += OnSnapshotReceived;
                _client.OnReconnecting += OnReconnecting;
                _client.OnReconnected += OnReconnected;
            }

            if (_reloadSignal != null)
            {
                _reloadSignal.Event += OnApplicationReload;
            }
            else
            {
                _logger.LogError("Reload signal reference not found!");
            }

            if (_pauseSignal != null)
            {
                _pauseSignal.Event += OnApplicationPaused;
            }

            if (_projectilePool == null)
            {
                _logger.LogError("projectile pool reference not found!");
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else
            {
                _logger.LogError("Scene loader reference not found!");
            }

            if (_connectingToGameSignal == null)
            {
                _logger.LogError($"{nameof(_connectingToGameSignal)} is null!");
            }
            if (_connectingToGameFailedSignal == null)
            {
                _logger.LogError($"{nameof(_connectingToGameFailedSignal)} is null!");
            }
        }

        /// <summary>
        /// Undoes every subscription made in the constructor and then disconnects the client.
        /// Signals are unsubscribed only when they were non-null at construction time.
        /// </summary>
        public void Dispose()
        {
            if (_client != null)
            {
                _client.OnConnected -= OnConnectedToServer;
                _client.OnConnectionFailed -= OnConnectionFailed;
                _client.OnDisconnected -= OnDisconnected;
                _client.OnJoinedRoom -= OnJoinedRoom;
                _client.OnLeftRoom -= OnLeftRoom;
                _client.OnEntitySpawned -= OnEntitySpawned;
                _client.OnEntityDespawned -= OnEntityDespawned;
                _client.OnPostEntitySpawned -= OnPostEntitySpawned;
                _client.OnPreSnapshotReceived -= OnPreSnapshotReceived;
                _client.OnEntitySnapshotReceived -= OnSnapshotReceived;
                _client.OnReconnecting -= OnReconnecting;
                _client.OnReconnected -= OnReconnected;
                
                _client.Disconnect();
            }

            if (_reloadSignal != null)
            {
                _reloadSignal.Event -= OnApplicationReload;
            }

            if (_pauseSignal != null)
            {
                _pauseSignal.Event -= OnApplicationPaused;
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }

            if (_toggleNetworkMonitorSignal != null)
            {
                _toggleNetworkMonitorSignal.UnRegister(OnNetworkMonitorToggled);
            }

            _gameModeFacade = null;
            _connectingToGameSignal = null;
            _connectingToGameFailedSignal = null;
            MatchmakingService = null;
        }

        /// <summary>
        /// Example: if _lastUpdate is 2.000 and now is 2.016, delta is 0.016, so NetworkTime grows
        /// by 0.016 after queued messages are pumped. The clock keeps running between connections.
        /// </summary>
        public void Tick()
        {
            double now = _stopwatch.Elapsed.TotalSeconds;
            double delta = now - _lastUpdate;
            _lastUpdate = now;

            if (_client != null)
            {
                // Pumping here lets client events such as spawns, snapshots and disconnects arrive
                // on the tick thread, inside Tick.
                _client.PumpMessageQueue();
                _client.NetworkTime += delta;
            }
        }

        /// <summary>
        /// Returns null for entities with no facade, including fake facades, which are never
        /// stored.
        /// </summary>
        public IEntityFacade GetEntityFacade(INetworkedEntity entity)
        {
            if (_spawnedFacades.ContainsKey(entity.NetworkID))
            {
                return _spawnedFacades[entity.NetworkID];
            }
            return null;
        }

        /// <summary>
        /// The cast throws InvalidCastException when the stored facade is not a T. A missing entry
        /// returns default(T), which is null for reference types.
        /// </summary>
        public T GetEntityFacade<T>(INetworkedEntity entity) where T: IEntityFacade
        {
            if (_spawnedFacades.ContainsKey(entity.NetworkID))
            {
                return (T)_spawnedFacades[entity.NetworkID];
            }
            return default(T);
        }

        /// <summary>
        /// Binds an external facade to an entity. An entity whose SpawnID is outside the manifest's
        /// entity array is silently ignored. Dictionary.Add throws if the network ID already has a
        /// facade.
        /// </summary>
        public void RegisterFacade<T>(INetworkedEntity entity, T facade) where T : IEntityFacade
        {
            if ((long)entity.SpawnID < _neonSettings.EntityManifestAsset.Entities.Length)
            {
                facade.SetEntity(entity);

                _spawnedFacades.Add(entity.NetworkID, facade);
            }
        }

        /// <summary>
        /// Turns off facade spawning for the new connection. Entities that arrive before
        /// SpawnFacades is set to true get no manifest facade until SpawnAllFacades runs.
        /// </summary>
        private void Connect(byte[] connectToken)
        {
            if (_client == null) throw new InvalidOperationException("Trying to connect, but Neon client was not injected");

            _spawnFacades = false;
            _client.Connect(connectToken);
        }

        public void Disconnect()
        {
            if (_client == null) throw new InvalidOperationException("Trying to disconnect, but Neon client was not injected");

            _client.Disconnect();
        }

        /// <summary>
        /// Both helpers fire the connecting signal with the mode and map IDs before handing the
        /// token to Connect.
        /// </summary>
        private void ConnectToNewCustomGame(CustomGameParameters customGameParams, byte[] connectToken)
        {
            _connectingToGameSignal?.Fire(customGameParams.GameModeID, customGameParams.MapID);
            Connect(connectToken);
        }

        private void ConnectToExistingRoom(ServerDetail server, byte[] connectToken)
        {
            _connectingToGameSignal?.Fire(server.GameModeID, server.MapID);
            Connect(connectToken);
        }
        
        /// <summary>
        /// With the server override on, the web API is skipped: a loopback token for the configured
        /// address is used right away and the callback is never invoked. Otherwise the response
        /// goes to OnCreateCustomGameResponse.
        /// </summary>
        public void CreateCustomGame(Region region, CustomGameParameters customGameParams, ResponseHandler<CreateGameResponse> callback)
        {
            _connectingToGameSignal?.Fire(customGameParams.GameModeID, customGameParams.MapID);
            if (_buildSettings.ServerSettings.OverrideServer)
            {
                GetValidatedOverrideServerSettings(out var overrideIpv4, out var overrideIpv6, out var overridePort);
                byte[] overrideToken = _loopbackService.GetConnectToken(overrideIpv4, overrideIpv6, overridePort, customGameParams, (int)JoinTimeout);
                Connect(overrideToken);
                return;
            }
            // A second call before the response arrives only logs an error and then replaces the
            // stored callback and parameters, so the first caller is never answered.
            if (_createCustomGameCallback != null)
            {
                _logger.LogError($"{nameof(CreateCustomGame)} Called while a callback was already set. Ensure it's not being called multiple times before the initial one responds");
            }
            
            _createCustomGameCallback = callback;
            _customGameParams = customGameParams;
            _apiService.CreateCustomGame(region, customGameParams.GameModeID, customGameParams.MapID, customGameParams.MaxPlayerCount, customGameParams.IsPrivate, customGameParams.AllowSpectators, OnCreateCustomGameResponse);
        }

        /// <summary>
        /// Both room join paths overwrite any pending callback without a check and share
        /// OnGameServerRequestResponse.
        /// </summary>
        public void ConnectWithRoomID(int roomID, ResponseHandler<JoinGameResponse> callback)
        {
            _requestGameServerCallback = callback;
            _apiService.JoinGame(roomID, OnGameServerRequestResponse);
        }
        
        public void ConnectWithRoomCode(string roomCode, ResponseHandler<JoinGameResponse> callback)
        {
            _requestGameServerCallback = callback;
            _apiService.JoinGame(roomCode, OnGameServerRequestResponse);
        }
        /// <summary>
        /// Matchmaking calls Connect with its token, so facade spawning is turned off just as on
        /// the other paths.
        /// </summary>
        public void ConnectViaMatchmaking(Region region)
        {
            MatchmakingService.SearchGame(region, Connect);
        }

        /// <summary>
        /// The override path builds a loopback token with -1 as its last argument, fires the
        /// requesting signal and connects without invoking the callback. The normal path asks the
        /// API for a server for the chosen playlist.
        /// </summary>
        public void QuickMatchConnect(int playlistID, ResponseHandler<JoinGameResponse> callback)
        {
            if (_buildSettings.ServerSettings.OverrideServer)
            {
                GetValidatedOverrideServerSettings(out var overrideIpv4, out var overrideIpv6, out var overridePort);
                byte[] overrideToken = _loopbackService.GetConnectToken(overrideIpv4, overrideIpv6, overridePort, (int)JoinTimeout, -1);
                _logger.Log("Connecting to server: {0}:{1}", overrideIpv4, overridePort);
                _requestingGameSignal?.Fire();
                Connect(overrideToken);
                return;
            }
            if (_requestGameServerCallback != null)
            {
                _logger.LogError($"{nameof(QuickMatchConnect)} Called while a callback was already set. Ensure it's not being called multiple times before the initial one responds");
            }
            
            _requestGameServerCallback = callback;
            _apiService.RequestGameServer(_dataService.GetPlaylist(playlistID), Region.NA, OnGameServerRequestResponse);
        }

        /// <summary>
        /// Starts the local loopback server before asking it for a token, then connects to it.
        /// </summary>
        public void ConnectToLoopback()
        {
            _requestingGameSignal?.Fire();
            _loopbackService.Start();
            Connect(_loopbackService.GetConnectToken(-1));
            _logger.Log("Connecting to server: 127.0.0.1:9001 on Loopback");
        }

        /// <summary>
        /// Both checks need a non-empty string that parses as an address of the matching family.
        /// For example, "::1" fails the IPv4 check but passes the IPv6 check.
        /// </summary>
        private static bool IsValidIPV4(string ipString)
        {
            return !string.IsNullOrEmpty(ipString) && IPAddress.TryParse(ipString, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork;
        }
        
        private static bool IsValidIPV6(string ipString)
        {
            return !string.IsNullOrEmpty(ipString) && IPAddress.TryParse(ipString, out var ip) && ip.AddressFamily == AddressFamily.InterNetworkV6;
        }
        
        private void GetValidatedOverrideServerSettings(out string ipV4, out string ipV6, out int port)
        {
            RealTimeServerSettings overrideSettings = _buildSettings.ServerSettings;
            
            ipV4 = overrideSettings.ServerIPv4;
            bool validIPv4 = IsValidIPV4(ipV4);
            
            ipV6 = overrideSettings.ServerIPV6;
            bool validIPv6 = IsValidIPV6(ipV6);
            
            port = overrideSettings.ServerPort;

            if (!validIPv4 && !validIPv6)
            {
                _logger.LogError("Overriding server with no valid IPv4 or IPv6 address! Defaulting IPv4 to 127.0.0.1 and IPv6 to ::1");
                ipV4 = "127.0.0.1";
                ipV6 = "::1";
            }

            // Port 0 or 70000 falls outside 1 to 65535 and becomes 9001; port 7777 is kept.
            if (port is <= 0 or > ushort.MaxValue)
            {
                _logger.LogError("Overriding server with no valid port! Defaulting port to 9001");
                port = 9001;
            }
        }

        /// <summary>
        /// Message writing is a pair: the writer from BeginMessage must be returned through
        /// EndMessage, which sends it on the chosen QoS channel.
        /// </summary>
        public Neon.Core.IO.DataWriter BeginMessage(ushort messageID)
        {
            if (_client == null) throw new InvalidOperationException("Trying to begin message, but Neon client was not injected");

            return _client.BeginMessage(messageID);
        }

        public void EndMessage(Neon.Core.IO.DataWriter writer, QoSChannel qosChannel)
        {
            if (_client == null) throw new InvalidOperationException("Trying to end message, but Neon client was not injected");

            _client.EndMessage(writer, qosChannel);
        }

        public void AddMessageListener(ushort messageType, GameClientMessageHandler messageHandler)
        {
            if (_client == null) throw new InvalidOperationException("Trying to add a message listener, but the Neon client was not injected");

            _client.AddMessageListener(messageType, messageHandler);
        }

        public void RemoveMessageListener(ushort messageType, GameClientMessageHandler messageHandler)
        {
            if (_client == null) throw new InvalidOperationException("Trying to remove a message listener, but the Neon client was not injected");

            _client.RemoveMessageListener(messageType, messageHandler);
        }

        /// <summary>
        /// Fires the removed signal before the facade's own despawn callback, then drops the entry.
        /// Unknown IDs only log a warning.
        /// </summary>
        public void DespawnFacade(INetworkedEntity entity)
        {
            if (_spawnedFacades.ContainsKey(entity.NetworkID))
            {
                IEntityFacade facade = _spawnedFacades[entity.NetworkID];

                if (_entityFacadeRemovedSignal != null)
                {
                    _entityFacadeRemovedSignal.Fire(entity);
                }

                facade.OnEntityDespawned();
                _spawnedFacades.Remove(entity.NetworkID);
            }
            else
            {
                _logger.LogWarning("SPAWNED FACADE WILL NOT BE DESPAWN NETWORK ID {0}", entity.NetworkID);
            }
        }

        /// <summary>
        /// Like DespawnFacade, but leaves the facade's OnEntityDespawned uncalled, so its owner
        /// handles cleanup.
        /// </summary>
        public void UnregisterFacade(INetworkedEntity entity)
        {
            if (_spawnedFacades.ContainsKey(entity.NetworkID))
            {
                if (_entityFacadeRemovedSignal != null)
                {
                    _entityFacadeRemovedSignal.Fire(entity);
                }

                _spawnedFacades.Remove(entity.NetworkID);
            }
        }

        /// <summary>
        /// Creates facades for known entities that lack one, runs their spawn callback and fires
        /// the post-facade signal. Entities that get a null facade are skipped.
        /// </summary>
        private void SpawnAllFacades()
        {
            for (int i = 0; i < _client.NetworkedEntities.Count; ++i)
            {
                INetworkedEntity entity = _client.NetworkedEntities[i];

                if (_spawnedFacades.ContainsKey(entity.NetworkID) == false)
                {
                    IEntityFacade facade = SpawnEntityFacade(entity);

                    if (facade != null)
                    {
                        facade.OnEntitySpawned();

                        if (_postFacadeSpawnedSignal != null)
                        {
                            _postFacadeSpawnedSignal.Fire(entity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops every facade entry except GameModeFacade ones, so the game mode facade is still
        /// registered afterwards. The facades get no despawn callback here.
        /// </summary>
        private void ClearObjects()
        {
            if (_projectilePool != null)
            {
                _projectilePool.Clear();
            }

            if (_spawnedFacades != null)
            {
                // Keys are collected first because removing entries while enumerating a Dictionary
                // throws InvalidOperationException.
                var keysToRemove = new List<NetworkEntityID>();
                foreach (var pair in _spawnedFacades)
                {
                    if (!(pair.Value is GameModeFacade))
                    {
                        keysToRemove.Add(pair.Key);
                    }
                }

                for (int i = keysToRemove.Count, count = 0; count < i; ++count)
                {
                    _spawnedFacades.Remove(keysToRemove[count]);
                }
            }
        }

        /// <summary>
        /// Suspends the client while the application is paused and resumes it on unpause.
        /// </summary>
        private void OnApplicationPaused(bool paused)
        {
            _client.Suspend = paused;
        }

        /// <summary>
        /// The client handlers below turn client events into signals and do nothing when a signal
        /// was not injected.
        /// </summary>
        private void OnConnectedToServer()
        {
            if (_connectedToServerSignal != null)
            {
                _connectedToServerSignal.Fire();
            }
        }
        
        private void OnConnectionFailed(ConnectionStatus status, string message)
        {
            _logger.LogError("Failed to connect to game server: " + message);

            if (_connectionFailedSignal != null)
            {
                _connectionFailedSignal.Fire(status, message);
            }
        }

        private void OnDisconnected(ConnectionStatus status, string message)
        {
            if (_disconnectedSignal != null)
            {
                _disconnectedSignal.Fire(status, message);
            }
        }
        
        private void OnReconnecting()
        {
            if (_reconnectingSignal != null)
            {
                _reconnectingSignal.Fire();
            }
        }
        
        private void OnReconnected()
        {
            if (_reconnectedSignal != null)
            {
                _reconnectedSignal.Fire();
            }
        }

        private void OnJoinedRoom(DataReader.ReaderState readerState, DataReader reader)
        {
            if (_joinedRoomSignal != null)
            {
                _joinedRoomSignal.Fire(readerState, reader);
            }
        }

        private void OnLeftRoom()
        {
            if (_leftRoomSignal != null)
            {
                _leftRoomSignal.Fire();
            }
        }

        /// <summary>
        /// Returns null when spawning is off, when the SpawnID is past the manifest's array, when
        /// the entry has no prefab, or when the prefab has no IEntityFacade component. On success
        /// the new instance is bound and stored, and its OnEntitySpawned is left to the post-spawn
        /// step.
        /// </summary>
        private IEntityFacade SpawnEntityFacade(INetworkedEntity entity)
        {
            IEntityFacade facade = null;
            if (_spawnFacades && (long)entity.SpawnID < _neonSettings.EntityManifestAsset.Entities.Length)
            {
                GameObject entityFacadePrefab = _neonSettings.EntityManifestAsset.Entities[entity.SpawnID].Facade;
                if (entityFacadePrefab != null && entityFacadePrefab.GetComponent<IEntityFacade>() != null)
                {
                    GameObject facadeGameObject = GameObject.Instantiate(entityFacadePrefab);

                    facade = facadeGameObject.GetComponent<IEntityFacade>();
                    facade.SetEntity(entity);

                    _spawnedFacades.Add(entity.NetworkID, facade);
                }
            }

            return facade;
        }

        /// <summary>
        /// Same instantiation as SpawnEntityFacade, but the facade is never stored. Client snapshot
        /// and despawn events therefore never reach it, and the caller must manage it.
        /// </summary>
        public IEntityFacade SpawnFakeEntityFacade(INetworkedEntity entity)
        {
            IEntityFacade facade = null;
            if (_spawnFacades && (long)entity.SpawnID < _neonSettings.EntityManifestAsset.Entities.Length)
            {
                GameObject entityFacadePrefab = _neonSettings.EntityManifestAsset.Entities[entity.SpawnID].Facade;
                if (entityFacadePrefab != null && entityFacadePrefab.GetComponent<IEntityFacade>() != null)
                {
                    GameObject facadeGameObject = GameObject.Instantiate(entityFacadePrefab);

                    facade = facadeGameObject.GetComponent<IEntityFacade>();
                    facade.SetEntity(entity);
                }
            }

            return facade;
        }

        /// <summary>
        /// Game mode entities are first bound to the injected GameModeFacade. Facade creation then
        /// runs for every entity, and the spawned signal fires whether or not a facade was made.
        /// </summary>
        private void OnEntitySpawned(INetworkedEntity entity)
        {
            if (entity is IGameMode)
            {
                this.RegisterFacade(entity, _gameModeFacade);
            }

            SpawnEntityFacade(entity);

            if (_entitySpawnedSignal != null)
            {
                _entitySpawnedSignal.Fire(entity);
            }
        }

        /// <summary>
        /// Runs after OnEntitySpawned. The post-entity signal fires before any facade work, so its
        /// listeners run before the facade's OnEntitySpawned.
        /// </summary>
        public void OnPostEntitySpawned(INetworkedEntity entity)
        {
            ProjectileEntity projectileEntity = entity as ProjectileEntity;
            IEntityFacade facade = null;
            
            if (_postEntitySpawnedSignal != null)
            {
                _postEntitySpawnedSignal.Fire(entity);
            }

            //No existing facade
            if (!_spawnedFacades.TryGetValue(entity.NetworkID, out facade))
            {
                // Projectiles with a VisualID above zero that got no manifest facade take a facade
                // from the pool. Other entities without a facade stop here.
                if (projectileEntity != null && projectileEntity.VisualID > 0)
                {
                    _projectilePool.AddProjectileEntity(entity);
                    ProjectileFacade newFacade = _projectilePool.Spawn(entity);
                    
                    if (newFacade != null)
                    {
                        newFacade.SetEntity(entity);
                        _spawnedFacades.Add(entity.NetworkID, newFacade);
                        facade = newFacade;
                    }
                }
            }

            //We're having a projectile that already has a facade queried. That means that the existing projectile entity has completely rebuild
            //the data, and has been re-merged into the projectile. This could possibly happen when the Mod generates an AOE after it has been
            //destroyed due to the trigger event in LateUpdate and the Siphon ability creating a new projectile.
            //
            //The facade will be queried but OnPostEntitySpawned need to run the re-initialization for the visual.
            else if (projectileEntity != null)
            {
                // An existing projectile facade is re-initialized instead of spawned again, and
                // the method returns before the generic spawn callback below.
                ProjectileFacade projectile = facade as ProjectileFacade;
                projectile.OnPostReassignedProjectile();
                
                if (_postFacadeSpawnedSignal != null)
                {
                    _postFacadeSpawnedSignal.Fire(entity);
                }

                return;
            }

            if (facade != null)
            {
                facade.OnEntitySpawned();

                if (_postFacadeSpawnedSignal != null)
                {
                    _postFacadeSpawnedSignal.Fire(entity);
                }
            }
        }

        /// <summary>
        /// Pool-backed projectile that is never stored in the facade map. The post-entity signal
        /// fires even when the entity is null or has no visual, and the facade is then null.
        /// </summary>
        public ProjectileFacade SpawnFakeProjectile(ProjectileEntity entity)
        {
            ProjectileFacade facade = null;

            if (entity != null && entity.VisualID > 0)
            {
                _projectilePool.AddProjectileEntity(entity);
                facade = _projectilePool.Spawn(entity);

                if (facade != null)
                {
                    facade.SetEntity(entity);
                    facade.OnEntitySpawned();
                }
            }

            if(_postEntitySpawnedSignal != null)
            {
                _postEntitySpawnedSignal.Fire(entity);
            }

            return facade;
        }

        /// <summary>
        /// The removed signal and the facade's despawn callback run first. The despawned signal
        /// fires for every entity, with or without a facade.
        /// </summary>
        private void OnEntityDespawned(INetworkedEntity entity)
        {
            var networkEntityID = entity.NetworkID;

            if (_spawnedFacades.TryGetValue(networkEntityID, out var facade))
            {
                if (_entityFacadeRemovedSignal != null)
                {
                    _entityFacadeRemovedSignal.Fire(entity);
                }

                facade.OnEntityDespawned();

                // The entry is checked again because the facade's callback runs in between and may
                // have changed the map.
                if (_spawnedFacades.ContainsKey(networkEntityID))
                {
                    _spawnedFacades.Remove(networkEntityID);
                }
            }

            if (_entityDespawnedSignal != null)
            {
                _entityDespawnedSignal.Fire(entity);
            }
        }

        /// <summary>
        /// Snapshot events reach only entities with a facade, and the matching signal fires only
        /// after that facade has handled the snapshot.
        /// </summary>
        private void OnPreSnapshotReceived(INetworkedEntity entity, ISerializable prevState, ISerializable newState)
        {
            IEntityFacade facade = null;
            if (_spawnedFacades.TryGetValue(entity.NetworkID, out facade))
            {
                facade.OnPreSnapshotReceived(prevState, newState);

                if (_preEntitySnapshotReceivedSignal != null)
                {
                    _preEntitySnapshotReceivedSignal.Fire(entity, prevState, newState);
                }

            }
        }

        private void OnSnapshotReceived(INetworkedEntity entity)
        {
            IEntityFacade facade = null;
            if (_spawnedFacades.TryGetValue(entity.NetworkID, out facade))
            {
                facade.OnSnapshotReceived();

                if (_entitySnapshotReceivedSignal != null)
                {
                    _entitySnapshotReceivedSignal.Fire(entity);
                }
            }
        }

        /// <summary>
        /// Reload disconnects and then clears non-game-mode facades and pooled projectiles.
        /// </summary>
        private void OnApplicationReload(SceneLocation location)
        {
            Disconnect();
            ClearObjects();
        }

        /// <summary>
        /// Clears objects only when leaving the gameplay scene, but resyncs network time after
        /// every scene change.
        /// </summary>
        private void OnSceneChanged(string oldScene, string newScene)
        {
            if(oldScene == SceneNames.Gameplay)
            {
                ClearObjects();
            }
            _client.UpdateNetworkTime();
        }

        private void OnNetworkMonitorToggled(bool enabled)
        {
            if(_client != null)
            {
                _client.MonitorTraffic = enabled;
            }
        }

        /// <summary>
        /// The token arrives as Base64 and is decoded before connecting. The callback runs on
        /// success and on failure and is then cleared, so a new request no longer triggers the
        /// already-set warning.
        /// </summary>
        private void OnGameServerRequestResponse(JoinGameResponse response)
        {
            if (response.Success)
            {
                byte[] data = Convert.FromBase64String(response.ConnectToken);
                Connect(data);
            }

            _requestGameServerCallback?.Invoke(response);
            _requestGameServerCallback = null;
        }
        
        /// <summary>
        /// On success it connects using the parameters stored by CreateCustomGame. On failure it
        /// fires the failed signal. Either way the callback runs and is then cleared.
        /// </summary>
        private void OnCreateCustomGameResponse(CreateGameResponse response)
        {
            if (response.Success)
            {
                _logger.Log("Got create custom game connect token");
                
                byte[] data = Convert.FromBase64String(response.ResponseData);
                ConnectToNewCustomGame(_customGameParams, data);
            }
            else
            {
                _connectingToGameFailedSignal?.Fire();
            }
            
            _createCustomGameCallback?.Invoke(response);
            _createCustomGameCallback = null;
        }

        /// <summary>
        /// Hashes by Value cast to int, so IDs with equal Value always share a hash, which keeps
        /// this consistent with Equals.
        /// </summary>
        private class NetworkEntityComparer : IEqualityComparer<NetworkEntityID>
        {
            public bool Equals(NetworkEntityID x, NetworkEntityID y)
            {
                return x.Value == y.Value;
            }

            public int GetHashCode(NetworkEntityID obj)
            {
                return (int)obj.Value;
            }
        }
    }
}
