/*
 * Keeps an in-memory picture of other users, clans, friends and inbox messages for the local
 * player. The picture is rebuilt from the player cache each time the API service raises
 * UserDataReceived. Real-time events from the pusher signal then keep it current:
 * OnPusherEventReceived routes each one to a Process method, which changes the collections, marks
 * related messages read and raises the public events the UI listens to. Read, notified and seen
 * state is stored per local user ID in UserSettingsData, not in _inbox, so messages are filtered
 * when they are read out. Each API request stores one callback field, and the response handler
 * updates the cache before calling it.
 */
using System;
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.Connectivity;
using Source.Core.ThirdParty;
using Source.Core.Settings;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.Clan;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Settings;
using Message = Source.Core.WebServices.InviteType;
using PusherEvent = Source.Core.WebServices.InviteType;

namespace Source.Core.Caches
{
    /// <summary>
    /// Nothing is cached until InitializeCache runs on UserDataReceived. Most members read
    /// _playerCache.UserData.Profile, so they need the local player's data to be loaded.
    /// </summary>
    public sealed class RemoteCache : IDisposable
    {
        /// <summary>
        /// Age limit in seconds for IsClanStale, added to a clan's LastUpdatedTime and compared
        /// with the current server time.
        /// </summary>
        private const int ClanRefreshSeconds = 300;

        public delegate void RequestFullHandler(RemoteUserData data);

        public delegate void RequestFullClanHandler(RemoteClanData data);

        public delegate void FriendListChangedHandler();

        public delegate void InboxMessageAddedHandler(InboxData data);

        public delegate void InboxMessageRemovedHandler(string inboxID);

        public delegate void UserUpdatedHandler(RemoteUserData user);

        public delegate void ClanJoinedHandler();

        public delegate void MemberAddedHandler(RemoteUserData user);

        public delegate void MemberRemovedHandler(int userID);

        /// <summary>
        /// Predicate given to MarkAllAsRead; returning true marks that entry as read.
        /// </summary>
        public delegate bool MessageCheckHandler(InboxData data);

        public event FriendListChangedHandler FriendListChanged;

        public event UserUpdatedHandler UserUpdated;

        public event InboxMessageAddedHandler InboxMessageAdded;

        public event InboxMessageRemovedHandler InboxMessageRemoved;
        
        /// <summary>
        /// Raised by MarkAsSeen with the inbox ID on every call, including calls for a message that
        /// was already seen.
        /// </summary>
        public event InboxMessageRemovedHandler InboxMessageSeen;

        public event ClanJoinedHandler ClanJoined;

        /// <summary>
        /// Raised only by ClearLocalClan, after the player's clan ID and clan data have been reset.
        /// </summary>
        public event ClanJoinedHandler ClanLeft;

        public event MemberAddedHandler ClanMemberAdded;

        public event MemberRemovedHandler ClanMemberRemoved;

        private ISBMLog _logger;

        private IPlayerCache _playerCache;

        private IClientAPIService _apiService;

        /// <summary>
        /// Keyed by user ID and holding the local player too. Entries are added through
        /// GetOrCreateUser and are only dropped when InitializeCache clears the whole dictionary.
        /// </summary>
        private readonly Dictionary<int, RemoteUserData> _users = new();
        
        /// <summary>
        /// Every message received since the last initialization, read or not, in arrival order.
        /// Read state is kept in the saved settings lists and applied when messages are queried.
        /// </summary>
        private readonly List<InboxData> _inbox = new();
        
        /// <summary>
        /// Friend user IDs. AddFriend always creates the matching _users entry, so each ID here can
        /// be looked up in _users.
        /// </summary>
        private readonly HashSet<int> _friends = new();

        private PusherEventReceivedSignal _pusherEventReceivedSignal;

        private UserSettingsData _userSettings;

        private BuildSettings _buildSettings;

        private ServerTime _serverTime;

        private ApplicationReloadSignal _applicationReloadSignal;
        
        /// <summary>
        /// Filled in only when a user response arrives, just before OnRemoteUserDataReceived reads
        /// it, so that handler calls the callback of the request whose response is being handled.
        /// </summary>
        private RequestFullHandler _requestUserCallback;
        
        /// <summary>
        /// Set the same way as _requestUserCallback, from inside the GetClanData response, just
        /// before OnRemoteClanDataReceived calls it.
        /// </summary>
        private RequestFullClanHandler _requestClanCallback;

        private readonly Dictionary<int, RemoteClanData> _clans = new();

        /// <summary>
        /// These handlers are overwritten by each call to the matching method, so a response is
        /// passed to whichever handler was stored most recently.
        /// </summary>
        private ResponseHandler<SearchClanResponse> _searchClanCallback;

        private ResponseHandler<CreateClanResponse> _createClanCallback;
        
        private ResponseHandler<EditClanResponse> _editClanCallback;

        private ResponseHandler<SearchClanResponse> _getSuggestedClansCallback;

        private ResponseHandler<Response> _leaveClanCallback;

        /// <summary>
        /// Both subscriptions are guarded against null dependencies. The collections stay empty
        /// until the service raises UserDataReceived and InitializeCache runs.
        /// </summary>
        public RemoteCache(ISBMLog logger, IPlayerCache playerCache, IClientAPIService clientAPIService, PusherEventReceivedSignal pusherEventReceivedSignal, UserSettingsData userSettings, BuildSettings buildSettings, ServerTime serverTime, ApplicationReloadSignal applicationReloadSignal)
        {
            _logger = logger;
            _playerCache = playerCache;
            _apiService = clientAPIService;
            _pusherEventReceivedSignal = pusherEventReceivedSignal;
            _userSettings = userSettings;
            _buildSettings = buildSettings;
            _serverTime = serverTime;
            _applicationReloadSignal = applicationReloadSignal;

            _pusherEventReceivedSignal?.Register(OnPusherEventReceived);
            
            if (_apiService != null)
            {
                _apiService.UserDataReceived += OnLocalUserDataReceived;
            }
        }

        /// <summary>
        /// Removes the two handlers added in the constructor, then drops references. Methods that
        /// use the logger, player cache or server time fail with a null reference after this, so
        /// the instance must not be used again.
        /// </summary>
        public void Dispose()
        {
            _pusherEventReceivedSignal?.UnRegister(OnPusherEventReceived);
            
            if (_apiService != null)
            {
                _apiService.UserDataReceived -= OnLocalUserDataReceived;
            }

            _logger = null;
            _playerCache = null;
            _apiService = null;
            _pusherEventReceivedSignal = null;
            _serverTime = null;
            _applicationReloadSignal = null;
        }

        /// <summary>
        /// Get the state of the saved user profile.
        /// </summary>
        /// <param name="userID">The user id to check.</param>
        /// <returns>The state of the stored user.</returns>
        public UserStorageState GetUserState(int userID)
        {
            // FullFresh when a full profile is cached. Shallow when only a partial profile exists,
            // for example a clan member or an inbox sender. Invalid, with a log entry, when there
            // is no profile or no entry at all.
            if (_users.ContainsKey(userID))
            {
                var user = _users[userID];
                if (user.IsFullProfile)
                {
                    return UserStorageState.FullFresh;
                }

                if (user.Profile != null)
                {
                    return UserStorageState.Shallow;
                }

                _logger.Log($"Could not find shallow user data {userID}");
                return UserStorageState.Invalid;
            }

            _logger.Log($"Could not find user {userID}");
            return UserStorageState.Invalid;
        }

        /// <summary>
        /// Get a cached user by their userID.
        /// </summary>
        /// <param name="userID">The userID to be looked up.</param>
        /// <returns>Returns the cached data of a user if present.</returns>
        public RemoteUserData GetCachedUser(int userID)
        {
            // Returns null and logs on a miss; it never creates an entry, unlike the private
            // GetOrCreateUser.
            if (!_users.ContainsKey(userID))
            {
                _logger.Log($"Could not find user {userID}");
                return null;
            }

            return _users[userID];
        }

        public RemoteClanData GetClan(int clanID)
        {
            // With the clan feature off this returns null even for cached clans, so every caller
            // in this class treats the clan as absent.
            if (!_buildSettings.FeatureSettings.Clan)
            {
                return null;
            }
            
            if (!_clans.ContainsKey(clanID))
            {
                return null;
            }

            return _clans[clanID];
        }

        /// <summary>
        /// Returns if the remote clan data is stale and we should refresh it.
        /// This only applies if the client is connected to the server and we have a server timestamp.
        /// </summary>
        public bool IsClanStale(RemoteClanData remoteClan)
        {
            // A LastUpdatedTime of zero is always stale, even without a server time. Without a
            // server time, any other timestamp never counts as stale. Example: LastUpdatedTime
            // 1000 gives 1300 < 1300 at server time 1300, not stale, and stale at 1301.
            var hasTime = _serverTime.TryGetServerTime(out var serverTime);

            return remoteClan.LastUpdatedTime == 0  || (hasTime && remoteClan.LastUpdatedTime + ClanRefreshSeconds < serverTime);
        }

        /// <summary>
        /// Builds a new list of unread, non-internal messages in arrival order, so callers can
        /// change it without touching _inbox.
        /// </summary>
        public List<InboxData> GetInbox()
        {
            var inbox = new List<InboxData>();

            for (var i = 0; i < _inbox.Count; i++)
            {
                var message = _inbox[i];
                
                if (ShouldShowToUser(message))
                {
                    inbox.Add(message);
                }
            }

            return inbox;
        }

        /// <summary>
        /// Returns the earliest unread message from that user with that exact type, or null. Unlike
        /// GetInbox, internal types such as sent requests are not filtered out.
        /// </summary>
        public InboxData GetMessageFromUserOfType(int userID, string inviteType)
        {
            InboxData returnMessage = null;
            var userSettings = GetOrCreateSettings();
            
            for (var i = 0; i < _inbox.Count; i++)
            {
                if (_inbox[i].Profile != null
                    && _inbox[i].Profile.UserID == userID
                    && _inbox[i].Type == inviteType
                    && !userSettings.ReadMessages.Contains(_inbox[i].ID))
                {
                    returnMessage = _inbox[i];
                    break;
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Same search as GetMessageFromUserOfType, but matched on the message's clan ID instead of
        /// its profile.
        /// </summary>
        public InboxData GetMessageFromClanOfType(int clanID, string inviteType)
        {
            InboxData returnMessage = null;
            var userSettings = GetOrCreateSettings();
            
            for (var i = 0; i < _inbox.Count; i++)
            {
                if (_inbox[i].Clan != null 
                    && _inbox[i].Clan.ClanID == clanID 
                    && _inbox[i].Type == inviteType
                    && !userSettings.ReadMessages.Contains(_inbox[i].ID))
                {
                    returnMessage = _inbox[i];
                    break;
                }
            }

            return returnMessage;
        }
        
        /// <summary>
        /// A message is visible only while its ID is missing from the saved read list and its type
        /// is not internal.
        /// </summary>
        private bool ShouldShowToUser(InboxData data)
        {
            var userSettings = GetOrCreateSettings();
            
            return !userSettings.ReadMessages.Contains(data.ID) && !IsInternalMessage(data.Type);
        }

        /// <summary>
        /// An already-read message is ignored: nothing is saved and no InboxMessageRemoved is
        /// raised. Otherwise the ID is recorded, the event is raised for non-internal types, and
        /// settings are saved once.
        /// </summary>
        public void MarkAsRead(InboxData data)
        {
            var userSettings = GetOrCreateSettings();
            
            if (!userSettings.ReadMessages.Contains(data.ID))
            {
                MarkAsReadInternal(data);
                _userSettings.Save();
            }
        }

        /// <summary>
        /// Checks the friend set only; a cached profile alone does not make someone a friend.
        /// </summary>
        public bool IsFriend(int userID)
        {
            return _friends.Contains(userID);
        }
        
        /// <summary>
        /// Returns a copy, so callers can change it while events update the friend set.
        /// </summary>
        public List<int> GetFriends()
        {
            return new List<int>(_friends);
        }
        
        /// <summary>
        /// Creates the entry if it is missing and applies the profile as full or shallow.
        /// UserUpdated is raised only for friends; other users change silently.
        /// </summary>
        public void SetUser(ProfileData statData, bool isFull)
        {
            if (statData == null)
            {
                _logger.LogError("Null user profile");
                return;
            }

            var userID = statData.UserID;
            var user = GetOrCreateUser(userID);
            user.SetProfile(statData, isFull);

            if (_friends.Contains(userID))
            {
                UserUpdated?.Invoke(user);
            }
        }

        /// <summary>
        /// After the clan entry is updated, each supplied member profile is cached as shallow. The
        /// local player is skipped because that profile comes from the player cache. With no
        /// members only the clan entry changes, so _playerCache is not touched.
        /// </summary>
        public void SetClan(ClanData clanData, bool isFullClan, ProfileData[] members = null)
        {
            if (clanData == null)
            {
                _logger.LogError("Null clan");
                return;
            }

            var clanID = clanData.ClanID;
            var clan = GetOrCreateClan(clanID);

            // The result of TryGetServerTime is ignored; whatever it writes into serverTimestamp
            // is stored as the clan's update time.
            _serverTime.TryGetServerTime(out var serverTimestamp);
            
            clan.SetClan(clanData, isFullClan, serverTimestamp, members);

            if (members == null || members.Length <= 0)
            {
                return;
            }

            for (var i = 0; i < members.Length; i++)
            {
                if (members[i].UserID != _playerCache.UserData.Profile.UserID)
                {
                    var user = GetOrCreateUser(members[i].UserID);
                    user.SetProfile(members[i], false);
                }
            }
        }

        /// <summary>
        /// Makes the clan the player's own: the profile's ClanID and ClanData are updated first,
        /// then the clan and its members are cached as full through SetClan. A null clan changes
        /// nothing.
        /// </summary>
        private void SetLocalClan(ClanData clan, ProfileData[] members)
        {
            if (clan == null)
            {
                return;
            }
            
            _playerCache.UserData.Profile.ClanID = clan.ClanID;
            _playerCache.UserData.ClanData = new ClanWithMembersData
            {
                Clan = clan,
                Members = members
            };
            
            SetClan(clan, isFullClan: true, members);
        }

        /// <summary>
        /// Must run while Profile.ClanID still holds the old clan, because that ID finds the cached
        /// entry. If the player owned the clan, the owner is cleared. The clan is then reapplied as
        /// not full, before the player's clan is reset and ClanLeft fires.
        /// </summary>
        private void ClearLocalClan()
        {
            if (_clans.ContainsKey(_playerCache.UserData.Profile.ClanID))
            {
                var clanData = _clans[_playerCache.UserData.Profile.ClanID];

                if (clanData.Clan.OwnerID == _playerCache.UserData.Profile.UserID)
                {
                    clanData.Clan.OwnerID = 0;
                }

                _serverTime.TryGetServerTime(out var serverTimestamp);
                
                clanData.SetClan(clanData.Clan, false, serverTimestamp);
            }

            _playerCache.UserData.Profile.ClanID = 0;
            _playerCache.UserData.ClanData = null;
            
            ClanLeft?.Invoke();
        }

        /// <summary>
        /// Request updated user data as a fresh copy. The callback may occur after this method is called because the response is handled asynchronously.
        /// </summary>
        public void RequestFullUser(int userID, RequestFullHandler callback)
        {
            // On a cache hit with a full profile the callback runs at once, on the caller's stack.
            // Otherwise it runs later from the API response, and gets null if the request fails.
            if (_users.ContainsKey(userID) && _users[userID].IsFullProfile)
            {
                callback?.Invoke(_users[userID]);
            }
            else
            {
                _apiService.GetUserData(userID, response =>
                {
                    _requestUserCallback = callback;
                    OnRemoteUserDataReceived(response);
                });
            }
        }

        /// <summary>
        /// Request updated clan data as a fresh copy. The callback may occur after this method is called because the response is handled asynchronously.
        /// </summary>
        public void RequestFullClanWithMembers(int clanID, RequestFullClanHandler callback)
        {
            // The cached clan is served only if it is full, has a member list and is not stale by
            // IsClanStale. Anything missing sends a fresh GetClanData request.
            _clans.TryGetValue(clanID, out var cachedClan);

            if (cachedClan != null
                && cachedClan.IsFullClan
                && cachedClan.HasMemberList
                && !IsClanStale(cachedClan))
            {
                callback?.Invoke(cachedClan);
            }
            else
            {
                _apiService.GetClanData(clanID, response =>
                {
                    _requestClanCallback = callback;
                    OnRemoteClanDataReceived(response);
                });
            }
        }

        public void RemoveFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
        {
            // Only sends the request. The friend set and inbox change only when a FriendRemoved
            // event reaches ProcessFriendRemoved.
            _apiService.RemoveFriend(userID, onResponse);
        }

        public bool HasBeenNotified(string inboxID)
        {
            var settings = GetOrCreateSettings();
            
            return settings.NotifiedMessages.Contains(inboxID);
        }

        /// <summary>
        /// Saves settings only when the ID is new, so repeat calls cost nothing.
        /// </summary>
        public void MarkAsNotified(string inboxID)
        {
            var settings = GetOrCreateSettings();
            
            if (!settings.NotifiedMessages.Contains(inboxID))
            {
                settings.NotifiedMessages.Add(inboxID);
                _userSettings.Save();
            }
        }

        public bool HasBeenSeen(string inboxID)
        {
            var settings = GetOrCreateSettings();
            
            return settings.SeenMessages.Contains(inboxID);
        }
        
        public void MarkAsSeen(string inboxID)
        {
            var settings = GetOrCreateSettings();
            
            // The ID is saved once, but InboxMessageSeen is raised on every call.
            if (!settings.SeenMessages.Contains(inboxID))
            {
                settings.SeenMessages.Add(inboxID);
                _userSettings.Save();
            }
            
            InboxMessageSeen?.Invoke(inboxID);
        }

        public void SearchClan(string searchQuery, ResponseHandler<SearchClanResponse> onSearched)
        {
            _searchClanCallback = onSearched;
            // With no API service the handler is still stored, but no request is sent and it is
            // never called.
            _apiService?.SearchClan(searchQuery, OnSearchClan);
        }

        public void CreateClan(ClanData clan, ResponseHandler<CreateClanResponse> onResponse)
        {
            _createClanCallback = onResponse;
            _apiService?.CreateClan(clan, OnCreateClan);
        }

        public void EditClan(ClanData clan, ResponseHandler<EditClanResponse> onResponse)
        {
            _editClanCallback = onResponse;
            _apiService?.EditClan(clan, OnEditClan);
        }
        
        public void GetSuggestedClans(ResponseHandler<SearchClanResponse> onResponse)
        {
            _getSuggestedClansCallback = onResponse;
            _apiService?.GetSuggestedClans(OnGetSuggestedClans);
        }

        public void LeaveClan(ResponseHandler<Response> onResponse)
        {
            _leaveClanCallback = onResponse;
            _apiService?.LeaveClan(OnLeaveClan);
        }

        /// <summary>
        /// If the player's data is missing, the method returns before clearing, so the previous
        /// contents stay. Otherwise the order matters. Friends and presences come before the inbox,
        /// so the startup game-invite check in ProcessInboxMessage can see presences. The inbox
        /// must be filled before the saved lists are cleaned, because cleaning drops any ID not in
        /// _inbox.
        /// </summary>
        private void InitializeCache()
        {
            if (_playerCache == null || _playerCache.UserData == null)
            {
                return;
            }

            _users.Clear();
            _inbox.Clear();
            _friends.Clear();
            _clans.Clear();

            var player = GetOrCreateUser(_playerCache.UserData.Profile.UserID);
            // The local player is always stored as a full profile.
            player.SetProfile(_playerCache.UserData.Profile, true);

            // Add clan members
            var clanMembers = _playerCache.UserData.ClanData;

            // The profile loops below assume Members and ClanMemberPresences are non-null whenever
            // the player has a clan.
            if (clanMembers != null && clanMembers.Clan != null)
            {
                _serverTime.TryGetServerTime(out var serverTimestamp);
                SetClan(clanMembers.Clan, true, clanMembers.Members);

                for (var i = 0; i < clanMembers.Members.Length; i++)
                {
                    var member = clanMembers.Members[i];
                    if (member.UserID != _playerCache.UserData.Profile.UserID)
                    {
                        var user = GetOrCreateUser(member.UserID);
                        user.SetProfile(member, false);
                    }
                }
                // Presences are applied after the profiles, so they attach to entries that already
                // exist; the local player's own presence is skipped.
                foreach (var presence in _playerCache.UserData.ClanMemberPresences)
                {
                    if (presence.UserID != _playerCache.UserData.Profile.UserID)
                    {
                        var user = GetOrCreateUser(presence.UserID);
                        user.Presence = presence;
                    }
                }
            }

            // Add friends into dictionary
            var friendData = _playerCache.UserData.Friends;
            // Friends and Inbox are read as arrays without null checks, while FriendClans is
            // checked.
            if (friendData.Length > 0)
            {
                for (var i = 0; i < friendData.Length; i++)
                {
                    AddFriend(friendData[i]);
                }

                foreach (var presence in _playerCache.UserData.FriendPresences)
                {
                    // A presence for a user not in _users is logged and dropped, not used to
                    // create an entry.
                    if (_users.ContainsKey(presence.UserID))
                    {
                        _users[presence.UserID].Presence = presence;
                    }
                    else
                    {
                        _logger.LogError($"Friend presence had no associated friend, id: {presence.UserID}");
                    }
                }

                // Raised only when there is at least one friend; an empty friend list gives no
                // notification.
                FriendListChanged?.Invoke();
            }

            // Add friend clans into dictionary
            var friendClanData = _playerCache.UserData.FriendClans;
            if (friendClanData != null && friendClanData.Length > 0)
            {
                for (var i = 0; i < friendClanData.Length; i++)
                {
                    var clanData = friendClanData[i];

                    // The player's own clan is skipped, so the full copy stored above is not
                    // replaced by a partial one.
                    if (clanData.ClanID != _playerCache.UserData.Profile.ClanID)
                    {
                        SetClan(clanData, isFullClan: false);
                    }
                }
            }
            
            // Add inbox messages into list
            var inboxData = _playerCache.UserData.Inbox;
            for (var i = 0; i < inboxData.Length; i++)
            {
                // Startup processing skips the friend-accepted and member-joined side effects and
                // live presence updates. Visible messages still raise InboxMessageAdded.
                ProcessInboxMessage(inboxData[i], true);
            }

            // Clean message cache
            var userSettings = GetOrCreateSettings();
            // Each saved list is trimmed to IDs still in the inbox. Example: read list {a, b, c}
            // with inbox {b, d} becomes {b}.
            CleanInboxMessageRecord(userSettings.ReadMessages);
            CleanInboxMessageRecord(userSettings.NotifiedMessages);
            CleanInboxMessageRecord(userSettings.SeenMessages);
            
            _userSettings.Save();
        }

        private void CleanInboxMessageRecord(List<string> list)
        {
            // Runs backwards so RemoveAt does not shift entries that have not been checked yet.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var isValid = false;

                for (var j = 0; j < _inbox.Count; j++)
                {
                    if (_inbox[j].ID == list[i])
                    {
                        isValid = true;
                        break;
                    }
                }

                if (!isValid)
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Scans every stored entry without stopping, so if two entries share the ID the last one
        /// wins. A new entry and empty lists are added only in memory; the caller's next Save
        /// writes them.
        /// </summary>
        private IndividualUserSettingsData GetOrCreateSettings()
        {
            IndividualUserSettingsData setting = null;
            var ID = _playerCache.UserData.Profile.UserID;
            
            foreach (var userSetting in _userSettings.Users)
            {
                if (userSetting.ID == ID)
                {
                    setting = userSetting;
                }
            }

            if (setting == null)
            {
                setting = new IndividualUserSettingsData{ ID = ID };
                _userSettings.Users.Add(setting);
            }

            if (setting.ReadMessages == null)
            {
                setting.ReadMessages = new List<string>();
            }
            
            if (setting.NotifiedMessages == null)
            {
                setting.NotifiedMessages = new List<string>();
            }
            
            if (setting.SeenMessages == null)
            {
                setting.SeenMessages = new List<string>();
            }

            return setting;
        }

        #region User Cache
        /// <summary>
        /// Adds an empty RemoteUserData on a miss; callers are expected to set its profile right
        /// away.
        /// </summary>
        private RemoteUserData GetOrCreateUser(int userID)
        {
            if (!_users.ContainsKey(userID))
            {
                _users[userID] = new RemoteUserData();
            }

            return _users[userID];
        }
        #endregion
        
        #region Clan Cache
        /// <summary>
        /// Adds an empty RemoteClanData on a miss; callers fill it with SetClan.
        /// </summary>
        private RemoteClanData GetOrCreateClan(int clanID)
        {
            if (!_clans.ContainsKey(clanID))
            {
                _clans[clanID] = new RemoteClanData();
            }

            return _clans[clanID];
        }
        #endregion

        #region Inbox
        /// <summary>
        /// Does not save, so callers can mark several messages and save once. A repeat is logged as
        /// an error, but InboxMessageRemoved is still raised for non-internal types.
        /// </summary>
        private void MarkAsReadInternal(InboxData data)
        {
            var userSettings = GetOrCreateSettings();

            if (!userSettings.ReadMessages.Contains(data.ID))
            {
                userSettings.ReadMessages.Add(data.ID);
            }
            else
            {
                _logger.LogError($"Trying to read a message that was already read: {data.ID}");
            }

            if (!IsInternalMessage(data.Type))
            {
                InboxMessageRemoved?.Invoke(data.ID);
            }
        }

        /// <summary>
        /// The predicate is evaluated for every entry, including ones already read, but only unread
        /// matches are marked. There is one save at the end, even when nothing matched.
        /// </summary>
        private void MarkAllAsRead(MessageCheckHandler handler)
        {
            var userSettings = GetOrCreateSettings();
            
            for (var i = 0; i < _inbox.Count; i++)
            {
                var entry = _inbox[i];
                var entryType = entry.Type;

                var shouldMarkAsRead = handler(entry);
                if (shouldMarkAsRead && !userSettings.ReadMessages.Contains(entry.ID))
                {
                    MarkAsReadInternal(entry);
                }
            }

            _userSettings.Save();
        }

        /// <summary>
        /// Always stores the friend's profile as shallow, which replaces any full profile; the set
        /// ignores a friend who is already present.
        /// </summary>
        private void AddFriend(ProfileData friend)
        {
            var userID = friend.UserID;
            var user = GetOrCreateUser(userID);
            user.SetProfile(friend, false);
            
            _friends.Add(userID);
        }

        /// <summary>
        /// The message is appended without checking for an existing ID. A sender's profile is
        /// cached only when the user is unknown, so a full profile already cached is not replaced
        /// by the message's shallow copy.
        /// </summary>
        private void ProcessInboxMessage(InboxData data, bool initialUpdate = false)
        {
            if (data == null)
            {
                return;
            }
            
            _inbox.Add(data);

            var otherProfile = data.Profile;

            if (otherProfile != null)
            {
                if (!_users.ContainsKey(otherProfile.UserID))
                {
                    var user = GetOrCreateUser(otherProfile.UserID);
                    user.SetProfile(otherProfile, false);
                }
            }
            else
            {
                _logger.LogWarning($"Hey, this {nameof(InboxData)} doesn't have a profile: {data.Type}");
            }
            
            switch (data.Type)
            {
                // Accept and join side effects run only for live messages; at startup the player
                // data already reflects them.
                case Message.FriendRequestAccepted:
                {
                    if (!initialUpdate)
                    {
                        ProcessFriendAccepted(data);
                    }
                }
                    break;
                case Message.MemberJoined:
                {
                    if (!initialUpdate)
                    {
                        ProcessMemberJoined(data);
                    }
                }
                    break;
                case Message.GameInviteReceived:
                {
                    // Here we want to remove all game invites that do not have a user to back it up,
                    // this should only happen upon application starting, so we want to clean up in case one existed while
                    // going into offline mode.
                    if (initialUpdate)
                    {
                        // This only exists if the response included a profile, since we make it above in that case.
                        var user = otherProfile != null ? GetOrCreateUser(otherProfile.UserID) : null;
                        // Example: an unread invite whose sender has no cached presence, perhaps
                        // sent before going offline, is marked read during startup and so is never
                        // shown.
                        var userSettings = GetOrCreateSettings();
                        var read = userSettings.ReadMessages.Contains(data.ID);
                        
                        if (data.Type == Message.GameInviteReceived && (user == null || user.Presence == null) && !read)
                        {
                            MarkAsReadInternal(data);
                        }
                    }
                }
                    break;
                // Unlike the cases above, these run at startup too, so saved invites and requests
                // tied to an accepted membership are cleared on every rebuild.
                case Message.MemberRequestAccepted:
                case Message.ClanInviteAccepted:
                {
                    ProcessMemberOrClanRequestAccepted(data);
                }
                    break;
            }

            // A live message's presence is applied only to friends or members of the local clan.
            // Other senders keep whatever presence they had.
            if (!initialUpdate)
            {
                if (data.Presence != null && otherProfile != null)
                {
                    var isFriend = _friends.Contains(otherProfile.UserID);
                    var isClanMember = false;
                    if (!isFriend)
                    {
                        // Example: with the local clan 12 cached and holding user 40, a non-friend
                        // 40 with a non-zero ClanID counts as a clan member. If GetClan returns
                        // null, the comparison against true makes it false.
                        isClanMember = otherProfile.ClanID != 0
                                       && _playerCache.UserData.Profile.ClanID != 0
                                       && GetClan(_playerCache.UserData.Profile.ClanID)?.Members.Contains(otherProfile.UserID) == true;
                    }

                    if (isFriend || isClanMember)
                    {
                        var user = GetOrCreateUser(otherProfile.UserID);
                        user.Presence = data.Presence;
                        UserUpdated?.Invoke(user);
                    }
                }
            }

            // Checked after the handlers above, so a message they marked read raises no
            // InboxMessageAdded.
            if (ShouldShowToUser(data))
            {
                InboxMessageAdded?.Invoke(data);
            }
        }

        /// <summary>
        /// Expects acceptData.Profile to be set. Example: an unread FriendRequestReceived from user
        /// 7 plus an accept from 7 marks both read, so the accept is never shown. If only an unread
        /// FriendRequestSent matched, that entry is read and the accept stays visible.
        /// </summary>
        private void ProcessFriendAccepted(InboxData acceptData)
        {
            if (acceptData == null)
            {
                return;
            }
            
            var userSettings = GetOrCreateSettings();

            // Have to mark whatever message we got
            // Go through the inbox to see if we need to remove one from requested or received etc
            var removeRequestMessage = false;
                
            for (var i = 0; i < _inbox.Count; i++)
            {
                var entry = _inbox[i];
                var entryType = entry.Type;

                if (entryType == Message.FriendRequestSent ||
                    entryType == Message.FriendRequestReceived)
                {
                    // If friendship was accepted we remove messages regarding sent or received requests.
                    if (entry.Profile != null)
                    {
                        if (entry.Profile.UserID == acceptData.Profile.UserID)
                        {
                            if (!userSettings.ReadMessages.Contains(entry.ID))
                            {
                                MarkAsReadInternal(entry);

                                if (entryType == Message.FriendRequestReceived)
                                {
                                    removeRequestMessage = true;
                                }
                            }
                        }
                    }
                }
            }

            if (removeRequestMessage)
            {
                MarkAsReadInternal(acceptData);
            }
            
            // Saved before the friend is added, so FriendListChanged listeners see both the read
            // state and the new friend.
            _userSettings.Save();
            
            AddFriend(acceptData.Profile);
            
            FriendListChanged?.Invoke();
        }

        /// <summary>
        /// Expects acceptData.Profile to be set. Clears matching sent member requests and received
        /// clan invites from the same user. The accept message itself is always marked read, so it
        /// never raises InboxMessageAdded.
        /// </summary>
        private void ProcessMemberOrClanRequestAccepted(InboxData acceptData)
        {
            if (acceptData == null)
            {
                return;
            }
            
            if (acceptData.Clan != null)
            {
                // If our local data by chance doesn't have the correct clan we will get it.
                if (GetClan(acceptData.Clan.ClanID) == null)
                {
                    SetClan(acceptData.Clan, false);
                }
            }
            
            var userSettings = GetOrCreateSettings();
            
            for (var i = 0; i < _inbox.Count; i++)
            {
                var entry = _inbox[i];
                var entryType = entry.Type;

                if (entryType == Message.MemberRequestSent ||
                    entryType == Message.ClanInviteReceived)
                {
                    // If membership was accepted we remove messages regarding sent requests or received invites.
                    if (entry.Profile != null)
                    {
                        if (entry.Profile.UserID == acceptData.Profile.UserID)
                        {
                            if (!userSettings.ReadMessages.Contains(entry.ID))
                            {
                                MarkAsReadInternal(entry);
                            }
                        }
                    }
                }
            }

            MarkAsReadInternal(acceptData);
            
            _userSettings.Save();
        }

        /// <summary>
        /// A null payload, for example a failed cast in OnPusherEventReceived, is ignored.
        /// </summary>
        private void ProcessGameInviteExpired(GameInviteExpiredData expiredData)
        {
            if (expiredData == null)
            {
                return;
            }
                
            // Every game invite for the expired room is marked read, whoever sent it; invites
            // without a presence are left alone.
            MarkAllAsRead(entry => entry.Type == Message.GameInviteReceived && entry.Presence != null && entry.Presence.RoomID == expiredData.RoomID);
        }

        /// <summary>
        /// Expects Profile and Clan on the message. When the local player joined, the full clan is
        /// fetched and the work finishes in OnMemberJoinedAndFullClanReceived. For anyone else the
        /// clan is updated in place, creating a partial entry if needed.
        /// </summary>
        private void ProcessMemberJoined(InboxData data)
        {
            if (data == null)
            {
                return;
            }

            // We need to refetch the clan if we are the one joining
            if (data.Profile.UserID == _playerCache.UserData.Profile.UserID)
            {
                RequestFullClanWithMembers(data.Clan.ClanID, OnMemberJoinedAndFullClanReceived);
            }
            else
            {
                var clan = GetClan(data.Clan.ClanID);
                if (clan == null)
                {
                    _logger.Log("Member joined on a clan that did not exist, creating it");
                    clan = GetOrCreateClan(data.Clan.ClanID);
                    
                    _serverTime.TryGetServerTime(out var serverTimestamp);
                    
                    clan.SetClan(data.Clan, false, serverTimestamp);
                }
                
                clan.Members.Add(data.Profile.UserID);
                // MemberAmount is recomputed from the member collection so the shown count follows
                // the change.
                clan.Clan.MemberAmount = clan.Members.Count;
                
                SetUser(data.Profile, false);
                
                // SetUser has just created this entry, so the indexer cannot miss.
                var user = _users[data.Profile.UserID];
                
                if (data.Presence != null)
                {
                    user.Presence = data.Presence;
                }
                    
                /*
                 * When a member joins the clan we must mark as read any ongoing clan inboxes
                 * requests both from and to that user.
                 */
                MarkAllAsRead(entry => entry.Profile != null && entry.Profile.UserID == user.Profile.UserID && (entry.Type == Message.ClanInviteSent || entry.Type == Message.MemberRequestReceived));
                    
                // Get and cache message
                var userSettings = GetOrCreateSettings();
    
                if (!userSettings.ReadMessages.Contains(data.ID))
                {
                    MarkAsReadInternal(data);
                    _userSettings.Save();
                }
                
                // Both events fire for the new member, whether or not they are a friend.
                ClanMemberAdded?.Invoke(user);
                UserUpdated?.Invoke(user);
            }
        }

        /// <summary>
        /// A null result means the clan fetch failed, and the app is sent back to the boot scene.
        /// Otherwise the local ID is added to Members, and a profile array is built from cached
        /// users. Example: members {3, 5} plus local player 9 give three slots. Any slot whose user
        /// is not cached stays null.
        /// </summary>
        private void OnMemberJoinedAndFullClanReceived(RemoteClanData clanData)
        {
            if (clanData == null)
            {
                _applicationReloadSignal.Fire(SceneLocation.Boot);
            }
            else
            {
                if (clanData.Clan == null)
                {
                    _logger.LogError("Trying to set the local clan to null");
                }
                else if (clanData.Members == null)
                {
                    _logger.LogError("Trying to set the local clan members to null");
                }
                else
                {
                    clanData.Members.Add(_playerCache.UserData.Profile.UserID);

                    var members = new ProfileData[clanData.Members.Count];
                    var i = 0;
                    foreach (var memberID in clanData.Members)
                    {
                        var user = GetCachedUser(memberID);

                        if (user != null)
                        {
                            members[i] = user.Profile;
                        }
                        else
                        {
                            _logger.LogError($"Could not find user: {memberID}");
                        }

                        i++;
                    }

                    // The player's clan is set directly here; unlike SetLocalClan, SetClan is not
                    // called again, since the response handler already stored the clan.
                    _playerCache.UserData.Profile.ClanID = clanData.Clan.ClanID;
                    _playerCache.UserData.ClanData = new ClanWithMembersData
                    {
                        Clan = clanData.Clan,
                        Members = members
                    };

                    ClanJoined?.Invoke();
                }
            }
        }

        private void ProcessMemberLeft(FriendRemovedData memberData)
        {
            if (memberData == null)
            {
                return;
            }

            ProcessMemberLeft(memberData.UserID);
        }

        /// <summary>
        /// The userID must already be in _users, since the indexer throws otherwise. The member
        /// leaves the local clan, whose count is recomputed and which is forced stale so later full
        /// requests fetch it again.
        /// </summary>
        private void ProcessMemberLeft(int userID)
        {
            var localClanID = _playerCache.UserData.Profile.ClanID;
            var localClan = GetClan(localClanID);
            
            var user = _users[userID];

            if (localClan != null)
            {
                localClan.Members.Remove(userID);
                localClan.Clan.MemberAmount = localClan.Members.Count;
                localClan.ForceStale();
            }
            else
            {
                _logger.LogError("Cannot find the local clan");
            }
            
            ClanMemberRemoved?.Invoke(userID);
            
            // Is it us?
            if (userID == _playerCache.UserData.Profile.UserID)
            {
                // ClearLocalClan reads Profile.ClanID to find the clan, so it runs before anything
                // else resets that ID.
                ClearLocalClan();
                
                /* 
                 * If the user is us we want to notify anyway so the local user gets updated with a null clan.
                 * If the user is a friend we want to notify again so it gets updated.
                 */
                UserUpdated?.Invoke(user);
            }
            else
            {
                // Other users only have their cached ClanID reset; the UserUpdated event goes out
                // just for friends.
                user.Profile.ClanID = 0;
                /*
                 * If it was a clan member but not our own we don't want to update anything
                 * unless the user is our friend since we don't show a clan on other people's profile.
                 */
                if (_friends.Contains(user.Profile.UserID))
                {
                    UserUpdated?.Invoke(user);
                }
            }
        }

        /// <summary>
        /// Every unread message from that user is marked read, whatever its type. The ID leaves the
        /// friend set, but the user's profile stays in _users.
        /// </summary>
        private void ProcessFriendRemoved(FriendRemovedData data)
        {
            if (data == null)
            {
                return;
            }
            
            var userSettings = GetOrCreateSettings();
            
            // Find all messages associated with that user and mark those as read.
            for (var i = 0; i < _inbox.Count; i++)
            {
                var entry = _inbox[i];
                var entryType = entry.Type;

                if (entry.Profile != null && entry.Profile.UserID == data.UserID)
                {
                    // If we haven't read it yet, we can't read it anymore, remove
                    if (!userSettings.ReadMessages.Contains(entry.ID))
                    {
                        MarkAsReadInternal(entry);
                    }
                }
            }
            
            _userSettings.Save();

            _friends.Remove(data.UserID);
            
            FriendListChanged?.Invoke();
        }
        #endregion

        /// <summary>
        /// Is this inbox type considered an internal message type?
        ///
        /// For some inbox message types we do need to keep it as a message within our list in the cache so the state knows it exists.
        /// For example if we are friends, and a new message is sent, we need to remove the currently received friend request if that is the case.
        /// However some messages will not actually show to the end user, so we want to automatically mark them as read or never show them to the user.
        /// </summary>
        private static bool IsInternalMessage(string inboxMessageType)
        {
            // Internal types stay in _inbox, so the accept and join handlers can find and clear
            // them. Since InboxMessageAdded and InboxMessageRemoved are skipped for them, the UI
            // never sees these messages.
            switch (inboxMessageType)
            {
                case Message.FriendRequestSent:
                case Message.ClanInviteSent:
                case Message.MemberRequestSent:
                case Message.GameInviteSent:
                case Message.MemberKicked:
                case Message.MemberJoined:
                    return true;
            }

            return false;
        }
        

        /// <summary>
        /// Each payload arrives as object and is cast per case. A failed as-cast yields null, which
        /// the Process methods ignore.
        /// </summary>
        private void OnPusherEventReceived(string eventName, object eventData)
        {
            switch (eventName)
            {
                case PusherEvent.MemberOnline:
                case PusherEvent.FriendOnline:
                case PusherEvent.MemberOffline:
                case PusherEvent.FriendOffline:
                {
                    // Presence events are applied only to cached users, and Friend events also
                    // need the user to be a friend. Member events are not checked against the
                    // clan. Offline events clear the presence, while Online events store the
                    // payload's presence.
                    if (eventData is not UserPresenceUpdate presenceUpdate)
                    {
                        _logger.LogError("Online status could not be casted");
                    }
                    else if (!_users.ContainsKey(presenceUpdate.Presence.UserID))
                    {
                        _logger.LogError($"Received status update from someone who is not in our user list");
                    }
                    else if ((eventName == PusherEvent.FriendOnline || eventName == PusherEvent.FriendOffline) && !_friends.Contains(presenceUpdate.Presence.UserID))
                    {
                        _logger.LogError($"Received status update from someone who is not in our friend list");
                    }
                    else
                    {
                        var user = _users[presenceUpdate.Presence.UserID];
                        user.Presence = eventName == PusherEvent.FriendOffline || eventName == PusherEvent.MemberOffline ? null : presenceUpdate.Presence;
                        UserUpdated?.Invoke(user);
                    }
                }
                    break;
                case PusherEvent.FriendRemoved:
                {
                    var friendData = eventData as FriendRemovedData;
                    ProcessFriendRemoved(friendData);
                }
                    break;
                case PusherEvent.MemberLeft:
                case PusherEvent.MemberKicked:
                {
                    var memberData = eventData as FriendRemovedData;
                    ProcessMemberLeft(memberData);
                }
                    break;
                case PusherEvent.GameInviteExpired:
                {
                    var gameInviteExpiredData = eventData as GameInviteExpiredData;
                    ProcessGameInviteExpired(gameInviteExpiredData);
                }
                    break;
                // Live inbox messages go through ProcessInboxMessage with initialUpdate false, so
                // accept and join side effects and presence updates apply.
                case Message.FriendRequestAccepted:        
                case Message.FriendRequestSent:				
                case Message.FriendRequestReceived:			
                case Message.MemberRequestSent:				
                case Message.MemberRequestReceived:			
                case Message.MemberRequestAccepted:			
                case Message.ClanInviteSent:					
                case Message.ClanInviteReceived:				
                case Message.ClanInviteAccepted:				
                case Message.GameInviteSent:					
                case Message.GameInviteReceived:				
                case Message.MemberJoined:			
                {
                    var inboxData = eventData as InboxData;
                    ProcessInboxMessage(inboxData);
                }
                    break;
                // SelfOnline is accepted and ignored; only names with no case here are logged as
                // unsupported.
                case PusherEvent.SelfOnline:
                    break;
                default:
                    _logger.LogError($"Unsupported event: {eventName}");
                    break;
            }
        }

        /// <summary>
        /// Each UserDataReceived rebuilds the whole cache from the player data, discarding anything
        /// learned from events in between.
        /// </summary>
        private void OnLocalUserDataReceived()
        {
            InitializeCache();
        }

        /// <summary>
        /// On success the profile is cached as full and the stored callback gets the cached entry,
        /// not the raw response; on failure it gets null.
        /// </summary>
        private void OnRemoteUserDataReceived(UserDataResponse response)
        {
            if (response.Success)
            {
                var profile = response.Data.Profile;
                SetUser(profile, true);
                _requestUserCallback?.Invoke(_users[profile.UserID]);
            }
            else
            {
                _requestUserCallback?.Invoke(null);
            }
        }
        
        /// <summary>
        /// On success the clan and members are cached as full, so the callback gets the _clans
        /// entry that RequestFullClanWithMembers reuses later; on failure it gets null.
        /// </summary>
        private void OnRemoteClanDataReceived(GetClanDataResponse response)
        {
            if (response.Success)
            {
                var data = response.Data;

                SetClan(response.Data.Clan, true, response.Data.Members);
                _requestClanCallback?.Invoke(_clans[response.Data.Clan.ClanID]);
            }
            else
            {
                _requestClanCallback?.Invoke(null);
            }
        }
        
        /// <summary>
        /// Results are cached as full clans without members, so RequestFullClanWithMembers will
        /// still fetch them. The handler gets the response on both success and failure.
        /// </summary>
        private void OnSearchClan(SearchClanResponse response)
        {
            if (response.Success)
            {
                var data = response.Data.Clans;
                
                for (var i = 0; i < data.Length; i++)
                {
                    SetClan(data[i], isFullClan: true);
                }
            }
            
            _searchClanCallback?.Invoke(response);
        }
        
        /// <summary>
        /// A created clan becomes the player's clan through SetLocalClan before the caller's
        /// handler runs.
        /// </summary>
        private void OnCreateClan(CreateClanResponse response)
        {
            if (response.Success)
            {
                var data = response.Data.ClanData;

                SetLocalClan(data.Clan, data.Members);
            }

            _createClanCallback?.Invoke(response);
        }
        
        /// <summary>
        /// Editing replaces the player's clan data with the returned version, members included, the
        /// same way as creation.
        /// </summary>
        private void OnEditClan(EditClanResponse response)
        {
            if (response.Success)
            {
                var data = response.Data.ClanData;

                SetLocalClan(data.Clan, data.Members);
            }

            _editClanCallback?.Invoke(response);
        }

        /// <summary>
        /// Handled like OnSearchClan: suggestions are cached as full clans without members.
        /// </summary>
        private void OnGetSuggestedClans(SearchClanResponse response)
        {
            if (response.Success)
            {
                var data = response.Data.Clans;

                for (var i = 0; i < data.Length; i++)
                {
                    SetClan(data[i], isFullClan: true);
                }
            }

            _getSuggestedClansCallback?.Invoke(response);
        }

        /// <summary>
        /// Only clears clan-related invites and requests; the player's clan is cleared by
        /// ClearLocalClan when a MemberLeft or MemberKicked event names the local player.
        /// </summary>
        private void OnLeaveClan(Response response)
        {
            if (response.Success)
            {
                // When a user leaves the clan we must mark as read any ongoing clan inboxes
                // requests both from and to that user.
                MarkAllAsRead(entry => entry.Type == Message.ClanInviteSent
                                        || entry.Type == Message.ClanInviteAccepted
                                        || entry.Type == Message.MemberRequestReceived);
            }

            _leaveClanCallback?.Invoke(response);
        }
    }
}
