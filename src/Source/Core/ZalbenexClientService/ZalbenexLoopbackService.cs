/*
 * Hosts an in-process ZalbenexServer and builds netcode connect tokens for it or for other
 * servers. Start runs a server on the local loopback address, and the address overload runs one on
 * given addresses. Both record the address and port that the parameterless GetConnectToken reuses.
 * Only one server exists at a time: Start refuses to run while one is live, and Stop, EarlyDispose
 * or an application reload clear it. The tokens pack the user ID, the session token and join
 * details into 256 bytes of user data, passed to a TokenFactory that uses the same protocol ID and
 * loopback key given to the server.
 */
using NorviRio.Server;
using NeonUnityClient.Debugging;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using System.Text;
using System;
using System.Net;
using System.Net.Sockets;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.Users;
using Source.Core.WebServices;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using SBM.Dispatching;
using SBM.Tickers;

namespace Source.Core.ZalbenexClientService
{
    public class ZalbenexLoopbackService : IZalbenexLoopbackService, IEarlyDisposable, IGizmoTicker, IBaseTicker
    {
        /// <summary>
        /// Tick rate passed to the server by both Start overloads.
        /// </summary>
        private const int LOOPBACK_TICKRATE = 30;

        private ZalbenexServer _server;
        private CallbackDispatcher _callbackDispatcher;
        private string _listenAddressv4;
        private string _listenAddressv6;
        private int _listenPort;
        private string _clientIP;
        private NeonSettings _neonSettings;
        private BuildSettings _buildSettings;
        private IAPIService _apiService;
        private IDataService _dataService;
        private IStorageService _storageService;
        private IPlayerCache _playerCache;
        private IUserController _userController;
        private ISBMLog _logger;
        /// <summary>
        /// Built once in the constructor from the same ProtocolID and LoopbackPrivateKey that each
        /// Start passes to the server, so tokens match any server this service starts.
        /// </summary>
        private TokenFactory _tokenFactory;

        private ApplicationReloadSignal _reloadSignal;
        private UserSettingsData _userSettingsData;

        public ZalbenexLoopbackService(
            CallbackDispatcher callbackDispatcher,
            GameCache gameCache,
            APISettings apiSettings,
            IDataService dataService,
            IPlayerCache playerCache,
            IUserController userController,
            BuildSettings buildSettings,
            NeonSettings neonSettings,
            IStorageService storageService,
            ISBMLog logger,
            ApplicationReloadSignal reloadSignal,
            UserSettingsData userSettingsData)
        {
            // The API service is created here, not injected, and is handed to every server this
            // service starts.
            _apiService = new APIService(logger, storageService, gameCache, dataService, apiSettings, callbackDispatcher);
            _callbackDispatcher = callbackDispatcher;
            _playerCache = playerCache;
            _userController = userController;
            _buildSettings = buildSettings;
            _neonSettings = neonSettings;
            _dataService = dataService;
            _storageService = storageService;
            _logger = logger;
            _reloadSignal = reloadSignal;
            _userSettingsData = userSettingsData;

            // These checks only log; construction carries on regardless.
            if (_playerCache == null)
            {
                _logger.LogError("Player cache not injected");
            }

            if (_userController == null)
            {
                _logger.LogError("User controller not injected");
            }

            if (_neonSettings == null)
            {
                _logger.LogError("Neon settings not injected");
            }

            if (_dataService == null)
            {
                _logger.LogError("Data service not injected");
            }

            if (_storageService == null)
            {
                _logger.LogError("Resource loader not injected");
            }

            _tokenFactory = new TokenFactory(_neonSettings.ProtocolID, _neonSettings.LoopbackPrivateKey);

            // A null address and a port of -1 mean no server has been started yet.
            _listenAddressv4 = null;
            _listenPort = -1;

            // The handler is removed again in EarlyDispose.
            if (_reloadSignal != null)
            {
                _reloadSignal.Event += OnApplicationReload;
            }
            else
            {
                _logger.LogError("Application reload signal");
            }
        }

        #region Properties

        /// <summary>
        /// Only the IPv4 address is exposed. Stop does not reset it, so it keeps the last server's
        /// value.
        /// </summary>
        public string ListenAddress => _listenAddressv4;

        public int ListenPort => _listenPort;

        /// <summary>
        /// Read only by GetServerEndpoints, to decide whether IPv6 or IPv4 endpoints come first.
        /// </summary>
        public string ClientIP
        {
            get => _clientIP;
            set => _clientIP = value;
        }

        #endregion

        #region Interface methods

        /// <summary>
        /// The _server check keeps Stop from logging an error when nothing is running.
        /// </summary>
        public void EarlyDispose()
        {
            if (_server != null)
            {
                Stop();
            }

            if (_reloadSignal != null)
            {
                _reloadSignal.Event -= OnApplicationReload;
            }
        }

        public void Start()
        {
            if (_server != null)
            {
                _logger.LogError("Tried to start an instance of loopback server while one is already running");
                return;
            }

            _server = new ZalbenexServer(
                1,
                LOOPBACK_TICKRATE,
                _apiService,
                _dataService,
                _userSettingsData.OfflineMode,
                _buildSettings.APISettings.GameVersion,
                _neonSettings.EntityManifestFile.text,
                _neonSettings.ProtocolID,
                _neonSettings.LoopbackPrivateKey,
                "127.0.0.1",
                string.Empty,
                0,
                0,
                null,
                null,
                0,
                _storageService,
                _callbackDispatcher,
                _logger, new UnityDebugDrawer(), 
                null);

            // The player's own server: an administrator's cheats run on it
            _server.Start(1, false, _playerCache.UserData.Profile.IsAdmin, false);

            _listenAddressv4 = "127.0.0.1";
            _listenAddressv6 = "::1";
            _listenPort = _server.Server.Port;

            // Copies the client network simulation settings (latency, jitter, loss, duplication)
            // onto the new server's simulator.
            if (_neonSettings != null)
            {
                _server.Server.Simulator.Enabled = _neonSettings.ClientNetworkSim.Enabled;
                _server.Server.Simulator.BaseLatency = _neonSettings.ClientNetworkSim.BaseLatency;
                _server.Server.Simulator.PingJitter = _neonSettings.ClientNetworkSim.LatencyVariance;
                _server.Server.Simulator.PacketLoss = _neonSettings.ClientNetworkSim.PacketLoss;
                _server.Server.Simulator.PacketDuplication = _neonSettings.ClientNetworkSim.PacketDuplication;
            }
        }

        /// <summary>
        /// Same flow as Start(), but listening on the given addresses and port; the recorded port
        /// is still read from the server rather than from the port argument.
        /// </summary>
        public void Start(string addressv4, string addressv6, int port)
        {
            if (_server != null)
            {
                _logger.LogError("Tried to start an instance of loopback server while one is already running");
                return;
            }

            _server = new ZalbenexServer(
                128,
                LOOPBACK_TICKRATE,
                _apiService,
                _dataService,
                _userSettingsData.OfflineMode,
                _buildSettings.APISettings.GameVersion,
                _neonSettings.EntityManifestFile.text,
                _neonSettings.ProtocolID,
                _neonSettings.LoopbackPrivateKey,
                addressv4,
                addressv6,
                port,
                0,
                null,
                null,
                0,
                _storageService,
                _callbackDispatcher,
                _logger, new UnityDebugDrawer(), null);

            _server.Start(false);

            _listenAddressv4 = addressv4;
            _listenAddressv6 = addressv6;
            _listenPort = _server.Server.Port;

            if (_neonSettings != null)
            {
                _server.Server.Simulator.Enabled = _neonSettings.ClientNetworkSim.Enabled;
                _server.Server.Simulator.BaseLatency = _neonSettings.ClientNetworkSim.BaseLatency;
                _server.Server.Simulator.PingJitter = _neonSettings.ClientNetworkSim.LatencyVariance;
                _server.Server.Simulator.PacketLoss = _neonSettings.ClientNetworkSim.PacketLoss;
                _server.Server.Simulator.PacketDuplication = _neonSettings.ClientNetworkSim.PacketDuplication;
            }
        }

        /// <summary>
        /// Setting _server to null after stopping is what allows a later Start to succeed.
        /// </summary>
        public void Stop()
        {
            if (_server == null)
            {
                _logger.LogError("Tried to stop the loopback server, but there isn't one running");
                return;
            }

            _server.Stop();
            _server = null;
        }

        #endregion

        #region Unity methods

        /// <summary>
        /// Called through IGizmoTicker; it only draws when a server is running and the debug
        /// overlay setting is on.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (_server == null || !_neonSettings.DrawLoopbackServerDebugOverlay)
            {
                return;
            }

            _server.Server.DrawDebugDisplay();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Orders the endpoints by the client's own address family: with ClientIP "::1" and both
        /// addresses set, the IPv6 endpoint comes first. A null or IPv4 ClientIP puts IPv4 first,
        /// and an empty addressV6 yields only the IPv4 endpoint. IPAddress.Parse throws on an
        /// unparsable address.
        /// </summary>
        private IPEndPoint[] GetServerEndpoints(string addressV4, string addressV6, int port)
        {
            IPEndPoint[] endpoints;
            if (!string.IsNullOrEmpty(addressV6))
            {
                IPAddress ip;
                bool parsed = IPAddress.TryParse(ClientIP, out ip);
                if (parsed && ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    endpoints = new[] { new IPEndPoint(IPAddress.Parse(addressV6), port), new IPEndPoint(IPAddress.Parse(addressV4), port) };
                }
                else
                {
                    endpoints = new[] { new IPEndPoint(IPAddress.Parse(addressV4), port), new IPEndPoint(IPAddress.Parse(addressV6), port) };
                }
            }
            else
            {
                endpoints = new[] { new IPEndPoint(IPAddress.Parse(addressV4), port) };
            }

            return endpoints;
        }

        /// <summary>
        /// Targets the running loopback server at its recorded addresses and port, passing -1 as
        /// the timeout. Returns null, with an error logged, when no server is running.
        /// </summary>
        public byte[] GetConnectToken(int roomID = -1)
        {
            if (_server == null)
            {
                _logger.LogError("Tried to generate a connect token for the loopback server, but there isn't one running");
                return null;
            }

            return GetConnectToken(_listenAddressv4, _listenAddressv6, _listenPort, -1, roomID);
        }

        /// <summary>
        /// Throws when there is no local user or no cached user token. The user data is a zeroed
        /// 256-byte array holding an int user ID, an int byte length, the UTF-8 token bytes, a
        /// ushort join state of 0 and an int room ID. For example, a 40-byte token fills 4 + 4 + 40
        /// + 2 + 4 = 54 bytes, and the rest stays zero.
        /// </summary>
        public byte[] GetConnectToken(string addressv4, string addressv6, int port, int timeout = 10, int roomID = -1)
        {
            if (_userController.LocalUser == null ||
                string.IsNullOrEmpty(_playerCache.UserToken))
            {
                throw new InvalidOperationException("User not authenticated, cannot generate connect token");
            }

            int userID = _userController.LocalUser.UserID;
            // In offline mode the token is replaced by an empty string, so its written length is
            // 0.
            string token = _userSettingsData.OfflineMode ? string.Empty : _playerCache.UserToken;

            byte[] userData = new byte[256];
            using (ByteArrayReaderWriter stream = ByteArrayReaderWriter.Get(userData))
            {
                stream.Write(userID);

                byte[] tokenBytes = Encoding.UTF8.GetBytes(token);
                stream.Write(tokenBytes.Length);
                stream.Write(tokenBytes);

                // This is the state we're joining with. Always join as Player (0)
                stream.Write((ushort)0);

                // Write room ID
                stream.Write(roomID);
            }

            IPEndPoint[] endpoints = GetServerEndpoints(addressv4, addressv6, port);

            return _tokenFactory.GenerateConnectToken(
                endpoints,
                -1,
                timeout,
                (ulong)userID,
                (ulong)userID,
                userData);
        }

        /// <summary>
        /// Builds a token for creating a custom game. The user data is written through a pooled
        /// ByteBuffer and DataWriter instead of ByteArrayReaderWriter. It carries the user ID, the
        /// token, join state 0, then room ID -2 followed by the game mode, map, max player count
        /// and the private and spectator flags.
        /// </summary>
        public byte[] GetConnectToken(string addressV4, string addressV6, int port, CustomGameParameters customGameParams, int timeout = 10)
        {
            if (_userController.LocalUser == null ||
                string.IsNullOrEmpty(_playerCache.UserToken))
            {
                throw new InvalidOperationException("User not authenticated, cannot generate connect token");
            }

            int userID = _userController.LocalUser.UserID;
            string token = _playerCache.UserToken;

            byte[] userData = new byte[256];
            using (Neon.Core.Utils.ByteBuffer buffer = Neon.Core.Utils.ByteBuffer.Get())
            {
                buffer.EnsureCapacity(256);
                using (Neon.Core.IO.DataWriter stream = Neon.Core.IO.DataWriter.Get(buffer))
                {
                    // Write user credentials
                    stream.WriteInt32(userID);
                    stream.WriteString(token);

                    // Write custom game properties
                    // This is the state we're joining with. Always join as Creating
                    stream.WriteUInt16(0);
                    stream.WriteInt32(-2);

                    stream.WriteByte(customGameParams.GameModeID);
                    stream.WriteByte(customGameParams.MapID);
                    stream.WriteByte(customGameParams.MaxPlayerCount);
                    stream.WriteBool(customGameParams.IsPrivate);
                    stream.WriteBool(customGameParams.AllowSpectators);

                    stream.Flush();
                }

                // The length is checked after Flush, so the full serialised size counts; anything
                // over 256 bytes throws instead of being cut short.
                if (buffer.Length > 256)
                {
                    throw new InvalidOperationException("User data (ID/token) exceeded 256 bytes!");
                }

                // Only buffer.Length bytes are copied out of the pooled buffer; the rest of
                // userData stays zero.
                Buffer.BlockCopy(buffer.InternalBuffer, 0, userData, 0, buffer.Length);
            }

            IPEndPoint[] endpoints = GetServerEndpoints(addressV4, addressV6, port);

            return _tokenFactory.GenerateConnectToken(
                endpoints,
                -1,
                timeout,
                (ulong)userID,
                (ulong)userID,
                userData);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// A reload stops any running server, so a new one can be started afterwards.
        /// </summary>
        private void OnApplicationReload(SceneLocation location)
        {
            if (_server != null)
            {
                Stop();
            }
        }
        #endregion
    }
}
