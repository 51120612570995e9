/*
 * Sends JSON posts to three backends (the API, store and game server URLs of APISettings) and
 * turns each answer into a typed Response for the caller's handler. Send serializes the payload.
 * It then passes the request to a hook set by RedirectPost, or posts it itself through one shared
 * HttpClient with a per-request timeout. Timeouts and network failures become synthetic error
 * JSON, so they still go through ReadResponse like a real answer. Connect keeps the returned CDN
 * location in the game cache and on disk, and the constructor reloads it. AuthenticateServer keeps
 * the server ID and token that later ServerPost calls attach.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SBM.Dispatching;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Server;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Sends requests to the web backend at the URLs of <see cref="APISettings"/>: the payload goes out as JSON,
    /// the answer's JSON is read into the response type and handed to the caller's handler on the main thread
    /// (through the callback dispatcher). A failed or timed-out request reaches the handler as a failed response.
    /// </summary>
    public sealed class APIService : IAPIService
    {
        /// <summary>
        /// Written under the persistent data path by Connect and read back by the constructor, so
        /// both must use the same name.
        /// </summary>
        private const string GameCacheFileName = "GameCache.dat";
        /// <summary>
        /// Ten seconds for Connect; the Post and StorePost callers pass their own timeout instead.
        /// </summary>
        private const int ConnectTimeoutMS = 10000;
        /// <summary>
        /// Ten seconds for AuthenticateServer and for every call that goes through ServerPost.
        /// </summary>
        private const int ServerTimeoutMS = 10000;
        /// <summary>
        /// Used in place of an HTTP status when no answer arrived; 503 and 408 are the standard
        /// Service Unavailable and Request Timeout codes.
        /// </summary>
        private const int NetworkErrorStatusCode = 503;
        private const int TimeoutStatusCode = 408;

        /// <summary>
        /// The infinite client timeout leaves the per-request CancellationTokenSource in SendAsync
        /// as the only limit; HttpClient's default 100 s would otherwise cut longer requests short.
        /// One static client is shared by all instances.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly ISBMLog _logger;
        private readonly IStorageService _storageService;
        private readonly GameCache _gameCache;
        private readonly IDataService _dataService;
        private readonly APISettings _settings;
        private readonly CallbackDispatcher _callbackDispatcher;

        /// <summary>
        /// When set, Send gives the URL, JSON, answer callback and timeout to this hook and makes
        /// no HTTP request; null means real sending.
        /// </summary>
        private PostRedirectHandler _redirectPost;
        /// <summary>
        /// Null until AuthenticateServer succeeds; ServerPost attaches whatever value it holds at
        /// call time, null included.
        /// </summary>
        private ServerAuth _serverAuth;

        public APIService(ISBMLog logger, IStorageService storageService, GameCache gameCache, IDataService dataService, APISettings apiSettings, CallbackDispatcher callbackDispatcher)
        {
            _logger = logger;
            _storageService = storageService;
            _gameCache = gameCache;
            _dataService = dataService;
            _settings = apiSettings;
            _callbackDispatcher = callbackDispatcher;

            // The CDN location of the last connection stays known when the backend can't be reached
            if (_storageService != null && _gameCache != null && string.IsNullOrEmpty(_gameCache.CDNLocation))
            {
                GameCache storedCache;
                // Runs only while the cache has no CDN location; a failed read or a null stored
                // cache leaves it empty, so GetCDNLocation falls back to the settings URL.
                if (_storageService.Read(out storedCache, LocationDirectory.PersistentDataPath, GameCacheFileName).Code == StatusCode.Success && storedCache != null)
                {
                    _gameCache.CDNLocation = storedCache.CDNLocation;
                }
            }
        }

        /// <summary>
        /// Sends only the game version. When the call succeeds but Data is null, nothing is stored
        /// or logged, yet the handler is still called.
        /// </summary>
        public void Connect(ResponseHandler<Response> onConnected)
        {
            var payload = new ConnectPayload { GameVersion = _settings.GameVersion };

            Send<ConnectPayload, ConnectResponse>(_settings.APIURL + SharedEndpoints.Connect, payload, response =>
            {
                if (response.Success && response.Data != null && _gameCache != null)
                {
                    _gameCache.CDNLocation = response.Data.CDNLocation;

                    if (_storageService != null)
                    {
                        // Writes the whole cache object so the next start can restore the CDN
                        // location in the constructor even if the backend is down; a write failure
                        // is only logged.
                        var storageResponse = _storageService.Write(_gameCache, LocationDirectory.PersistentDataPath, GameCacheFileName);
                        if (storageResponse.Code != StatusCode.Success)
                        {
                            _logger?.LogWarning("Unable to store the game cache: {0}", storageResponse);
                        }
                    }
                }
                else if (!response.Success)
                {
                    _logger?.LogWarning("Unable to connect to the API. Code: {0} Error: {1}", response.StatusCode, response.Error);
                }

                // Runs after the cache update, so a handler that calls GetCDNLocation already sees
                // the new location.
                onConnected?.Invoke(response);
            }, ConnectTimeoutMS);
        }

        /// <summary>
        /// Example: a cache holding null or "" returns _settings.CDNURL; once Connect has stored a
        /// location, that location wins.
        /// </summary>
        public string GetCDNLocation()
        {
            if (_gameCache != null && !string.IsNullOrEmpty(_gameCache.CDNLocation))
            {
                return _gameCache.CDNLocation;
            }

            return _settings.CDNURL;
        }

        /// <summary>
        /// Affects every later send, including server calls; passing null switches back to real
        /// HTTP.
        /// </summary>
        public void RedirectPost(PostRedirectHandler onPost)
        {
            _redirectPost = onPost;
        }

        public void Post<TPayload, TResponse>(string endpoint, TPayload payload, ResponseHandler<TResponse> onResponse, int timeoutMS)
            where TPayload : Payload
            where TResponse : Response
        {
            // The endpoint is appended to the base URL with plain string concatenation; no
            // separator is added.
            Send(_settings.APIURL + endpoint, payload, onResponse, timeoutMS);
        }

        public void StorePost<TPayload, TResponse>(string endpoint, TPayload payload, ResponseHandler<TResponse> onResponse, int timeoutMS)
            where TPayload : Payload
            where TResponse : Response
        {
            Send(_settings.StoreURL + endpoint, payload, onResponse, timeoutMS);
        }

        /// <summary>
        /// A null response comes from an empty body or unreadable JSON. It becomes a new T marked
        /// failed with HasData false; T therefore needs a public parameterless constructor for
        /// Activator. Otherwise the body's own APISuccess flag and the HTTP status go to
        /// Initialize.
        /// </summary>
        public T PrepareResponse<T>(T response, int statusCode) where T : Response
        {
            if (response == null)
            {
                response = Activator.CreateInstance<T>();
                response.Initialize(false, statusCode);
                response.HasData = false;
                return response;
            }

            response.Initialize(response.APISuccess, statusCode);
            return response;
        }

        /// <summary>
        /// The key and version travel in Data with no Auth, since this call is what obtains the
        /// auth.
        /// </summary>
        public void AuthenticateServer(int gameVersion, ResponseHandler<ServerAuthenticateResponse> onAuthenticated)
        {
            var payload = new ServerPayload<ServerAuthenticateInfo>
            {
                Data = new ServerAuthenticateInfo { GameVersion = gameVersion, ServerKey = _settings.ServerKey }
            };

            Send<ServerPayload<ServerAuthenticateInfo>, ServerAuthenticateResponse>(_settings.ServerURL + SharedEndpoints.ServerEndpoints.Authenticate, payload, response =>
            {
                if (response.Success && response.Data != null)
                {
                    // A failed attempt leaves any earlier ID and token in place; a success
                    // replaces them.
                    _serverAuth = new ServerAuth { ServerID = response.Data.ServerID, ServerToken = response.Data.ServerToken };
                }

                onAuthenticated?.Invoke(response);
            }, ServerTimeoutMS);
        }

        public void AuthenticateUsers(List<ServerAuthenticateUserData> users, ResponseHandler<ServerAuthenticateUsersResponse> onAuthenticated)
        {
            ServerPost(SharedEndpoints.ServerEndpoints.AuthenticateUsers, users, onAuthenticated);
        }

        public void CreateRooms(List<ServerCreateRoomInfo> rooms, ResponseHandler<ServerCreateRoomsResponse> onCreated)
        {
            ServerPost(SharedEndpoints.ServerEndpoints.CreateRooms, rooms, onCreated);
        }

        /// <summary>
        /// Unlike the list-based server calls, this one posts a single room object.
        /// </summary>
        public void UpdateRoom(int roomID, int gameModeID, int mapID, int humanCount, int spectatorCount, int botCount, int state, ResponseHandler<Response> onUpdated)
        {
            var room = new ServerUpdateRoomInfo
            {
                RoomID = roomID,
                GameModeID = gameModeID,
                MapID = mapID,
                HumanCount = humanCount,
                SpectatorCount = spectatorCount,
                BotCount = botCount,
                State = state
            };

            ServerPost(SharedEndpoints.ServerEndpoints.UpdateRoom, room, onUpdated);
        }

        public void DestroyRooms(List<ServerDestroyRoomInfo> rooms, ResponseHandler<Response> onDestroyed)
        {
            ServerPost(SharedEndpoints.ServerEndpoints.DestroyRooms, rooms, onDestroyed);
        }

        public void DisconnectUsers(List<int> userIDs, ResponseHandler<Response> onDisconnected)
        {
            ServerPost(SharedEndpoints.ServerEndpoints.DisconnectUsers, userIDs, onDisconnected);
        }

        public void SubmitResults(List<ServerUserResultInfo> results, ResponseHandler<ServerUserResultsResponse> onSubmitted)
        {
            ServerPost(SharedEndpoints.ServerEndpoints.SubmitResults, results, onSubmitted);
        }

        private void ServerPost<TData, TResponse>(string endpoint, TData data, ResponseHandler<TResponse> onResponse)
            where TResponse : Response
        {
            // Auth is read when the call is made, so a later AuthenticateServer does not change
            // payloads already sent.
            var payload = new ServerPayload<TData> { Auth = _serverAuth, Data = data };
            Send(_settings.ServerURL + endpoint, payload, onResponse, ServerTimeoutMS);
        }

        private void Send<TPayload, TResponse>(string url, TPayload payload, ResponseHandler<TResponse> onResponse, int timeoutMS)
            where TPayload : Payload
            where TResponse : Response
        {
            // Serialized once up front, so the redirect hook and the HTTP path receive identical
            // text.
            string json = JsonConvert.SerializeObject(payload);

            // Both sending paths end in this closure, which turns the raw text and status into
            // TResponse before the caller's handler sees it.
            GeneralResponseHandler onAnswer = (responseText, statusCode) =>
            {
                TResponse response = ReadResponse<TResponse>(url, responseText, statusCode);
                onResponse?.Invoke(response);
            };

            if (_redirectPost != null)
            {
                _redirectPost(url, json, onAnswer, timeoutMS);
            }
            else
            {
                // The task is not awaited: Send returns at once, and the result arrives only
                // through onAnswer.
                _ = SendAsync(url, json, onAnswer, timeoutMS);
            }
        }

        private async Task SendAsync(string url, string json, GeneralResponseHandler onAnswer, int timeoutMS)
        {
            string responseText;
            int statusCode;

            // One token covers both the post and the body read, so timeoutMS bounds the whole
            // exchange. For example, 10000 ms total, not per step.
            using (var timeout = new CancellationTokenSource(timeoutMS))
            {
                try
                {
                    using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                    using (var answer = await Http.PostAsync(url, content, timeout.Token).ConfigureAwait(false))
                    {
                        // PostAsync does not throw on error statuses, so a 4xx or 5xx body and
                        // code go on to ReadResponse like a success.
                        statusCode = (int)answer.StatusCode;
                        responseText = await answer.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation here comes from the timeout token and is reported as 408 with
                    // error JSON shaped like a backend failure.
                    statusCode = TimeoutStatusCode;
                    responseText = ErrorText(TimeoutStatusCode, "The request timed out after " + timeoutMS + " ms");
                }
                catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException)
                {
                    // Connection failures are reported as 503, with the exception message carried
                    // in the error JSON.
                    statusCode = NetworkErrorStatusCode;
                    responseText = ErrorText(NetworkErrorStatusCode, e.Message);
                }
            }

            // After ConfigureAwait(false), this code may run on a pool thread. The dispatcher
            // moves the callback off it; without a dispatcher, the handler runs right here.
            if (_callbackDispatcher != null)
            {
                _callbackDispatcher.Dispatch(() => onAnswer(responseText, statusCode));
            }
            else
            {
                onAnswer(responseText, statusCode);
            }
        }

        /// <summary>
        /// Example: status 200 with a non-JSON body throws JsonException. That gives a fresh failed
        /// response whose Error holds PlatformCode 200 and the parser message. An empty body skips
        /// parsing and yields a failed response with no Error set here.
        /// </summary>
        private TResponse ReadResponse<TResponse>(string url, string responseText, int statusCode)
            where TResponse : Response
        {
            TResponse response = null;
            string readError = null;

            if (!string.IsNullOrEmpty(responseText))
            {
                try
                {
                    response = JsonConvert.DeserializeObject<TResponse>(responseText);
                }
                catch (JsonException e)
                {
                    readError = e.Message;
                    _logger?.LogError("Unreadable answer from {0} ({1}): {2}", url, statusCode, e.Message);
                }
            }

            response = PrepareResponse(response, statusCode);

            if (readError != null)
            {
                // Set after PrepareResponse so the newly created failed instance carries the parse
                // message.
                response.Error = new ErrorResponse { PlatformCode = statusCode, Message = readError };
            }

            return response;
        }

        /// <summary>
        /// APISuccess false survives PrepareResponse, because PrepareResponse passes the body's own
        /// flag to Initialize.
        /// </summary>
        private static string ErrorText(int code, string message)
        {
            return JsonConvert.SerializeObject(new Response
            {
                APISuccess = false,
                Error = new ErrorResponse { PlatformCode = code, Message = message }
            });
        }
    }
}
