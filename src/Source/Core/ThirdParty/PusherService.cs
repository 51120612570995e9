/*
 * Each time the user's data arrives, the service either keeps its current socket, when it is
 * already on the same notification channel, or closes it and opens a new Pusher client for the new
 * channel. From there, control runs Connect, then OnConnected, then PusherAuth on the backend,
 * then OnAuthorized, then Subscribe, then OnEventReceived. Every socket callback is passed through
 * the CallbackDispatcher and captures the client instance that raised it. Each handler compares
 * that instance with _pusher, so callbacks from a replaced or disconnected client do nothing.
 */
using System;
using Newtonsoft.Json;
using PusherClient;
using SBM.Dispatching;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Settings;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Settings;
using PusherEvent = Source.Core.WebServices.InviteType;

namespace Source.Core.ThirdParty
{
    /// <summary>
    /// The push service: once the user's data is loaded online, it connects to the push server (the backend's
    /// /pusher socket), has the backend authorize the user's private notification channel (PusherAuth), subscribes
    /// to it and fires PusherEventReceivedSignal on the main thread with each event's name and its data, as the class
    /// that the listeners read. It disconnects on a reload to the boot screen (a logout, another login) and when
    /// disposed; in offline mode it stays off.
    /// </summary>
    public sealed class PusherService : IDisposable
    {
        /// <summary>
        /// Appended to the socket URL built from APIURL when a connection starts.
        /// </summary>
        private const string SocketPath = "/pusher";

        private ISBMLog _logger;
        private APISettings _settings;
        private IClientAPIService _apiService;
        private IPlayerCache _playerCache;
        private UserSettingsData _userSettings;
        private PusherEventReceivedSignal _pusherEventReceivedSignal;
        private ApplicationReloadSignal _applicationReloadSignal;
        private CallbackDispatcher _dispatcher;

        /// <summary>
        /// The one live client; setting it to null or replacing it turns every pending callback of
        /// the old client into a no-op.
        /// </summary>
        private Pusher _pusher;
        /// <summary>
        /// The channel the live client was opened for, compared on each user data load to decide
        /// whether to reconnect.
        /// </summary>
        private string _channelName;

        public PusherService(ISBMLog logger, APISettings settings, IClientAPIService apiService, IPlayerCache playerCache,
            UserSettingsData userSettings, PusherEventReceivedSignal pusherEventReceivedSignal,
            ApplicationReloadSignal applicationReloadSignal, CallbackDispatcher dispatcher)
        {
            _logger = logger;
            _settings = settings;
            _apiService = apiService;
            _playerCache = playerCache;
            _userSettings = userSettings;
            _pusherEventReceivedSignal = pusherEventReceivedSignal;
            _applicationReloadSignal = applicationReloadSignal;
            _dispatcher = dispatcher;

            // Registered in the constructor, so connecting needs no other call; Dispose removes
            // both registrations.
            _apiService.UserDataReceived += OnUserDataReceived;
            _applicationReloadSignal?.Register(OnApplicationReload);
        }

        public void Dispose()
        {
            // Closing the socket first means its callbacks find _pusher null before the other
            // fields are cleared.
            Disconnect();

            if (_apiService != null)
            {
                _apiService.UserDataReceived -= OnUserDataReceived;
            }

            _applicationReloadSignal?.UnRegister(OnApplicationReload);

            _logger = null;
            _settings = null;
            _apiService = null;
            _playerCache = null;
            _userSettings = null;
            _pusherEventReceivedSignal = null;
            _applicationReloadSignal = null;
            _dispatcher = null;
        }

        private void OnUserDataReceived()
        {
            // Nothing connects offline, before user data exists, without a channel, or with no
            // backend URL.
            if (_userSettings.OfflineMode || _playerCache.UserData == null || string.IsNullOrEmpty(_playerCache.NotificationChannel)
                || string.IsNullOrEmpty(_settings.APIURL))
            {
                return;
            }

            // Repeated user data loads on the same channel keep the existing connection.
            if (_pusher != null && _channelName == _playerCache.NotificationChannel)
            {
                return;
            }

            // A channel change, or no client yet, drops the old client before a new one is made.
            Disconnect();

            // The push server is the backend's: http(s)://host becomes ws(s)://host
            CallbackDispatcher dispatcher = _dispatcher;
            // The trailing slash is trimmed and the first four characters ("http") are dropped, so
            // an "https" base becomes "wss" and an "http" base becomes "ws", with the socket path
            // then appended.
            var pusher = new Pusher("ws" + _settings.APIURL.TrimEnd('/').Substring("http".Length) + SocketPath);
            pusher.Connected += socketID => dispatcher.Dispatch(() => OnConnected(pusher, socketID));
            pusher.Error += message => dispatcher.Dispatch(() => _logger?.LogError("Push service error: {0}", message));
            pusher.Disconnected += () => dispatcher.Dispatch(() => _logger?.Log("Push service disconnected"));
            pusher.Subscribed += channel => dispatcher.Dispatch(() => _logger?.Log("Push service subscribed to {0}", channel));

            // Both fields are set before Connect so the Connected handler sees this client as
            // current.
            _pusher = pusher;
            _channelName = _playerCache.NotificationChannel;
            _pusher.Connect();
        }

        private void OnApplicationReload(SceneLocation location)
        {
            // Reloads to any other scene keep the connection open.
            if (location == SceneLocation.Boot)
            {
                Disconnect();
            }
        }

        private void Disconnect()
        {
            if (_pusher != null)
            {
                _pusher.Disconnect();
                _pusher = null;
                _channelName = null;
            }
        }

        private void OnConnected(Pusher pusher, string socketID)
        {
            if (pusher != _pusher)
            {
                return;
            }

            // The backend receives the socket ID and the channel and returns the auth used to
            // subscribe.
            _apiService.PusherAuth(new PusherAuthData { SocketID = socketID, ChannelName = _channelName },
                response => OnAuthorized(pusher, response));
        }

        private void OnAuthorized(Pusher pusher, PusherAuthResponse response)
        {
            if (pusher != _pusher)
            {
                return;
            }

            // On failure the client stays connected but unsubscribed until it is disconnected or
            // the channel changes.
            if (!response.Success || response.Data == null)
            {
                _logger.LogError("Push service: the channel {0} was not authorized: {1}", _channelName, response.Error);
                return;
            }

            CallbackDispatcher dispatcher = _dispatcher;
            pusher.Subscribe(_channelName, response.Data.Auth, (eventName, data) => dispatcher.Dispatch(() => OnEventReceived(pusher, eventName, data)));
        }

        private void OnEventReceived(Pusher pusher, string eventName, string data)
        {
            if (pusher != _pusher)
            {
                return;
            }

            // Null data is fired as null; otherwise the JSON is read as the type chosen below, so
            // a FriendOnline event, for example, arrives as a UserPresenceUpdate.
            _pusherEventReceivedSignal.Fire(eventName, data == null ? null : JsonConvert.DeserializeObject(data, DataType(eventName)));
        }

        /// <summary>
        /// The class an event's data is read as: presences, a removed friend or member, an expired game invite, and
        /// for every other event an inbox message.
        /// </summary>
        private static Type DataType(string eventName)
        {
            // The cases are InviteType's string constants under the PusherEvent alias; any name
            // not listed, including unknown ones, is read as InboxData.
            switch (eventName)
            {
                case PusherEvent.FriendOnline:
                case PusherEvent.FriendOffline:
                case PusherEvent.MemberOnline:
                case PusherEvent.MemberOffline:
                case PusherEvent.SelfOnline:
                    return typeof(UserPresenceUpdate);
                case PusherEvent.FriendRemoved:
                case PusherEvent.MemberLeft:
                case PusherEvent.MemberKicked:
                    return typeof(FriendRemovedData);
                case PusherEvent.GameInviteExpired:
                    return typeof(GameInviteExpiredData);
                default:
                    return typeof(InboxData);
            }
        }
    }
}
