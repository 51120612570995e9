/*
 * Runs the client side of matchmaking. SearchGame asks the web API for a matchmaker token,
 * OnSearchGameResponse decodes it and connects a GameClient, and Tick pumps that client's messages
 * while a search is active. Message 16 forwards a search-state byte through a signal. Message 15
 * hands a game-server token to the handler given to SearchGame and schedules a disconnect for the
 * next Tick. The shared _matchmakingActive flag gates pumping and is cleared on disconnect,
 * connection failure or a failed API response. Initialize must run before SearchGame or Dispose,
 * since both reach the client it creates.
 */
using System;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.Game;
using Neon.Core.Client;
using Neon.Core.IO;
using SBM.Logging;


namespace Source.Core.ZalbenexClientService
{
    public sealed class MatchmakingService : ITickable, IInitialize, IDisposable
    {
        /// <summary>
        /// Receives the game-server token read from the matchmaker, always as a 2048-byte array.
        /// </summary>
        public delegate void ServerConnectionHandler(byte[] gameServerToken);

        /// <summary>
        /// Message IDs registered in Initialize, each bound to one handler below.
        /// </summary>
        private const ushort MSG_CONNECT_TO_SERVER = 15;
        private const ushort MSG_UPDATE_SEARCH_STATE = 16;
        
        private GameClient _matchmakingClient;
        private ISBMLog _logger;
        private IClientAPIService _apiService;
        private Source.Core.WebServices.RequestingGameSignal _requestingGameSignal;
        private Source.Core.WebServices.RequestingGameFailedSignal _requestingGameFailedSignal;
        private MatchmakingSearchStateUpdatedSignal _searchStateUpdatedSignal;
        private MatchmakingJoinedSignal _matchmakingJoinedSignal;

        /// <summary>
        /// Set by SearchGame and ConnectToMatchmakingServer, and cleared by disconnect, connection
        /// failure, a failed API response or DisconnectFromMatchmaking; Tick pumps the client only
        /// while it is true.
        /// </summary>
        private bool _matchmakingActive;
        private ServerConnectionHandler _serverConnectionHandler;
        /// <summary>
        /// Set by HandleMsgConnectToServer and consumed by the next Tick, so the disconnect happens
        /// there rather than inside the message handler.
        /// </summary>
        private bool _shouldDisconnect;

        private NetcodeIO.NET.TokenFactory _loopbackMatchmakerTokenFactory;
        private IPlayerCache _playerCache;
        
        public MatchmakingService(ISBMLog logger,
            IClientAPIService apiService,
            IPlayerCache playerCache,
            MatchmakingSearchStateUpdatedSignal searchStateUpdatedSignal,
            MatchmakingJoinedSignal matchmakingJoinedSignal,
            Source.Core.WebServices.RequestingGameSignal requestingGameSignal,
            Source.Core.WebServices.RequestingGameFailedSignal requestingGameFailedSignal
            )
        {
            _logger = logger;
            _searchStateUpdatedSignal = searchStateUpdatedSignal;
            _matchmakingJoinedSignal = matchmakingJoinedSignal;
            _requestingGameSignal = requestingGameSignal;
            _requestingGameFailedSignal = requestingGameFailedSignal;
            _apiService = apiService;
        }
        
        public void Initialize()
        {
            _matchmakingClient = new GameClient(false, _logger);
            _matchmakingClient.AddMessageListener(MSG_CONNECT_TO_SERVER, HandleMsgConnectToServer);
            _matchmakingClient.AddMessageListener(MSG_UPDATE_SEARCH_STATE, HandleMsgUpdateSearchState);

            _matchmakingClient.OnJoinedRoom += OnJoinedMatchmaker;
            _matchmakingClient.OnDisconnected += OnDisconnectedFromMatchmaker;
            _matchmakingClient.OnConnectionFailed += OnFailedToConnectToMatchmaker;

            _matchmakingActive = false;
        }

        public void Dispose()
        {
            // Only a connected client is told to disconnect, but the references are cleared in
            // every case.
            if (_matchmakingClient.Status == ConnectionStatus.Connected)
            {
                _matchmakingClient.Disconnect();
            }

            _matchmakingClient = null;
            _logger = null;
            _searchStateUpdatedSignal = null;
            _matchmakingJoinedSignal = null;
            _requestingGameSignal = null;
            _requestingGameFailedSignal = null;
            _apiService = null;
        }

        public void Tick()
        {
            // The pending disconnect runs before pumping, and because it clears
            // _matchmakingActive, no messages are pumped in that same Tick.
            if (_shouldDisconnect)
            {
                _shouldDisconnect = false;
                DisconnectFromMatchmaking();
            }
            
            if (_matchmakingClient != null && _matchmakingActive)
            {
                _matchmakingClient.PumpMessageQueue();
            }
        }

        private void HandleMsgConnectToServer(DataReader reader)
        {
            // The token is always read as a fixed 2048 bytes, and this same buffer is what the
            // handler receives.
            var token =  new byte[2048];
            reader.ReadBytes(token, token.Length);
            _logger.Log("Got connect token from matchmaker!");
            // Disconnecting is deferred to Tick instead of being done during message dispatch.
            _shouldDisconnect = true;
            _serverConnectionHandler?.Invoke(token);
        }

        private void HandleMsgUpdateSearchState(DataReader reader)
        {
            // The state arrives as one raw byte and is passed to the signal unchanged.
            var state = reader.ReadByte();
            _searchStateUpdatedSignal?.Fire(state);
        }

        private void OnJoinedMatchmaker(DataReader.ReaderState streamBegin, DataReader reader)
        {
            _logger.Log("Connected to matchmaking");
            _matchmakingJoinedSignal?.Fire();
        }

        private void OnDisconnectedFromMatchmaker(ConnectionStatus status, string message)
        {
            _matchmakingActive = false;
            _logger.Log("Disconnected from matchmaker: {0}", status);
        }

        private void OnFailedToConnectToMatchmaker(ConnectionStatus status, string message)
        {
            _matchmakingActive = false;
            _logger.Log("Failed to connect to matchmaking server: {0} {1}", status, message);
            _requestingGameFailedSignal?.Fire();
        }

        private void OnSearchGameResponse(SearchGameResponse response)
        {
            // On success, Data holds a base64 string whose decoded bytes are the matchmaker
            // connect token, and the handler stored by SearchGame stays in place for the later
            // game-server token.
            if (response.Success)
            {
                _logger.Log("Got matchmaking connect token! {0}", response.Data);
                var token = Convert.FromBase64String(response.Data);
                ConnectToMatchmakingServer(token, _serverConnectionHandler);
                return;
            }
            // A failed response ends the search, clearing the flag and firing the same failed
            // signal that a connection failure fires.
            _matchmakingActive = false;
            _logger.Log("Failed to find matchmaking server: {0} {1}", response.StatusCode, response.Error);
            _requestingGameFailedSignal?.Fire();
        }

        public void SearchGame(Region region, ServerConnectionHandler serverConnectionHandler)
        {
            // The flag is set before the API call, so Tick starts pumping even while the request
            // is still pending.
            _matchmakingActive = true;
            _serverConnectionHandler = serverConnectionHandler;
            // The result comes back through OnSearchGameResponse, which either connects to the
            // matchmaker or reports failure.
            _apiService.SearchGame(region, OnSearchGameResponse);
        }

        private void ConnectToMatchmakingServer(byte[] connectToken, ServerConnectionHandler serverConnectionHandler)
        {
            // Listeners hear that a game is being requested before the connection attempt, and a
            // later failure comes back through OnFailedToConnectToMatchmaker.
            _requestingGameSignal?.Fire();
            _matchmakingActive = true;
            _matchmakingClient.Connect(connectToken);
        }
        
        private void DisconnectFromMatchmaking()
        {
            // Like Dispose, this only disconnects a connected client, yet it always clears the
            // active flag.
            if(_matchmakingClient.Status == ConnectionStatus.Connected)
            {
                _matchmakingClient.Disconnect();
            }
            _matchmakingActive = false;
        }
    }
}
