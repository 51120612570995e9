/*
 * Shows the player's inbox as a list of entries built from RemoteCache and keeps it in step with
 * the cache. Refresh rebuilds the list whenever the component is enabled. After that, the cache's
 * added, removed and user-updated events change single entries, and each late tick rewrites every
 * entry's elapsed-time clock. Entry buttons are routed by MessageType to accept or deny API calls
 * for friend requests, clan invites and member requests, to marking a message read, or to joining
 * a game room. _processingEntry ties a pending request to its callback, and _isJoining blocks a
 * second join.
 */
using System;
using System.Collections.Generic;
using Neon.Core.Client;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.Tickers;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;
using Source.Game.Atlases;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public sealed class InboxList : SBMBehaviour, IInitialize, IDisposable, ILateTickable
    {
        [SerializeField] private Transform _scrollContents;
        /// <summary>
        /// Placeholder shown only while the list holds zero entries; it may be left unassigned,
        /// which RefreshEmptyText tolerates.
        /// </summary>
        [SerializeField] private GameObject _emptyText;
        /// <summary>
        /// Built in Initialize, which must run before Refresh or any cache handler uses it;
        /// LateTick alone checks it for null.
        /// </summary>
        private MaximizableList<InboxEntry> _inboxEntries;
        /// <summary>
        /// Set by a local JoinGame call or by RequestingGameSignal, and cleared only by
        /// ConnectionFailedSignal or RequestingGameFailedSignal.
        /// </summary>
        private bool _isJoining;
        /// <summary>
        /// The one entry whose accept or deny request is waiting for its API callback; starting
        /// another request before that callback replaces it, and the callback then acts on the
        /// newer entry.
        /// </summary>
        private InboxEntry _processingEntry;

        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private InboxEntryFactory InboxEntryFactory { get; set; }

        [Inject]
        private IBadgeAtlas BadgeAtlas { get; set; }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        [Inject]
        private OmniMenuStateSignal OmniMenuStateSignal { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        [Inject]
        private IClientAPIService APIService { get; set; }

        [Inject]
        private ServerTime ServerTime { get; set; }

        [Inject]
        private INeonService NeonService { get; set; }

        [Inject]
        private RequestingGameSignal RequestingGameSignal { get; set; }

        [Inject]
        private ConnectionFailedSignal ConnectionFailedSignal { get; set; }

        [Inject]
        private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        [Inject]
        private ClanAtlas ClanAtlas { get; set; }

        [Inject]
        private BlockingMessage BlockingMessage { get; set; }

        /// <summary>
        /// Empty override that does not call base.Awake; setup is done in Initialize.
        /// </summary>
        protected override void Awake()
        {
            
        }

        public void Initialize()
        {
            // Null-conditional registration skips any signal that was not injected; OnDestroy
            // unregisters the same three handlers.
            RequestingGameSignal?.Register(OnRequestingGame);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);

            _inboxEntries = new MaximizableList<InboxEntry>(_logger, _scrollContents, InboxEntryFactory);

            if (RemoteCache != null)
            {
                // Cache events are hooked only when a RemoteCache was injected, and they are
                // unhooked in Dispose rather than OnDestroy.
                RemoteCache.UserUpdated += OnFriendUpdated;
                RemoteCache.InboxMessageAdded += OnInboxMessageAdded;
                RemoteCache.InboxMessageRemoved += OnInboxMessageRemoved;
            }
        }

        /// <summary>
        /// Rebuilds from the cache on every enable, because OnFriendUpdated ignores changes while
        /// the component is inactive.
        /// </summary>
        private void OnEnable()
        {
            Refresh();
        }

        /// <summary>
        /// Clocks are refreshed only while this list is active and its entry list has been built.
        /// </summary>
        public void LateTick()
        {
            if (isActiveAndEnabled && _inboxEntries != null)
            {
                ServerTime.TryGetServerTime(out long now);

                for (int i = 0; i < _inboxEntries.Count; i++)
                {
                    UpdateClock(_inboxEntries[i], now);
                }
            }
        }

        /// <summary>
        /// Detaches the RemoteCache handlers attached in Initialize; signal handlers are detached
        /// separately in OnDestroy.
        /// </summary>
        public void Dispose()
        {
            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated -= OnFriendUpdated;
                RemoteCache.InboxMessageAdded -= OnInboxMessageAdded;
                RemoteCache.InboxMessageRemoved -= OnInboxMessageRemoved;
            }
        }

        /// <summary>
        /// Detaches every entry's handlers through Clear, unregisters the three game-request
        /// signals registered in Initialize, then drops the injected references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Clear();

            RequestingGameSignal?.UnRegister(OnRequestingGame);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
            RemoteCache = null;
            InboxEntryFactory = null;
            BadgeAtlas = null;
            RequestActiveMenuSignal = null;
            OmniMenuStateSignal = null;
            DataService = null;
            ServerTime = null;
        }

        /// <summary>
        /// Clears all entries, adds one per cached message whose Profile is set and logs the rest,
        /// then sorts newest first and updates the placeholder. For example, three messages where
        /// one has no profile yield two entries.
        /// </summary>
        private void Refresh()
        {
            Clear();

            var inbox = RemoteCache.GetInbox();
            for (int i = 0; i < inbox.Count; i++)
            {
                if (inbox[i].Profile != null)
                {
                    AddMessage(inbox[i]);
                }
                else
                {
                    LogError("Could not refresh inbox entry, null profile");
                }
            }

            SortInbox();
            RefreshEmptyText();
        }

        /// <summary>
        /// Removes the four button handlers from each entry before clearing, so no cleared entry
        /// keeps a handler from this list.
        /// </summary>
        private void Clear()
        {
            for (int i = 0; i < _inboxEntries.Count; i++)
            {
                _inboxEntries[i].MaximizeToggled -= OnMaximizeToggled;
                _inboxEntries[i].ProfilePressed -= OnProfilePressed;
                _inboxEntries[i].IgnorePressed -= OnIgnorePressed;
                _inboxEntries[i].JoinPressed -= OnJoinPressed;
            }

            _inboxEntries.Clear();
        }

        /// <summary>
        /// Adds an entry only if the sender is cached in RemoteCache; otherwise it logs, and that
        /// message gets no entry.
        /// </summary>
        private void AddMessage(InboxData data)
        {
            var userID = data.Profile.UserID;
            var state = RemoteCache.GetUserState(userID);
            // Compares the enum's underlying values, so Added and every state declared with a
            // larger value count as cached.
            if ((int)state >= (int)UserStorageState.Added)
            {
                var entry = SpawnEntry();
                PopulateEntry(data, RemoteCache.GetCachedUser(userID), entry);
            }
            else
            {
                _logger.LogError("Friend is in friend list but not in user data, this is an invalid state, id: " + userID);
            }
        }

        /// <summary>
        /// Mirrors SpawnEntry's four subscriptions before handing the entry back to the list.
        /// </summary>
        private void DeleteMessage(InboxEntry entry)
        {
            entry.MaximizeToggled -= OnMaximizeToggled;
            entry.ProfilePressed -= OnProfilePressed;
            entry.IgnorePressed -= OnIgnorePressed;
            entry.JoinPressed -= OnJoinPressed;
    
            _inboxEntries.Despawn(entry);
        }

        /// <summary>
        /// Every spawned entry gets the four button handlers; DeleteMessage and Clear remove the
        /// same four.
        /// </summary>
        private InboxEntry SpawnEntry()
        {
            InboxEntry entry = _inboxEntries.Spawn();
            entry.MaximizeToggled += OnMaximizeToggled;
            entry.ProfilePressed += OnProfilePressed;
            entry.IgnorePressed += OnIgnorePressed;
            entry.JoinPressed += OnJoinPressed;
            return entry;
        }

        /// <summary>
        /// Fills an entry from the message plus the cached user and clan; a null message, entry or
        /// cached user logs and leaves the entry untouched.
        /// </summary>
        private void PopulateEntry(InboxData data, RemoteUserData userData, InboxEntry entry)
        {
            if (data == null || entry == null || userData == null)
            {
                LogError("Could not populate inbox entry, null data");
                return;
            }

            // When GetClan returns null, null is passed as the clan below.
            var clan = RemoteCache.GetClan(userData.Profile.ClanID);
            entry.gameObject.SetActive(true);

            GameMode gameMode = null;
            // A game mode is looked up only when the message's presence has a non-zero RoomID;
            // room 0 or no presence leaves it null.
            if (data.Presence != null && data.Presence.RoomID != 0)
            {
                gameMode = GetGameMode(data.Presence);
            }

            // The game mode comes from the message's own presence, while the online state comes
            // from the cached user's presence.
            entry.Populate(BadgeAtlas, ClanAtlas, data, userData.Profile, clan == null ? null : clan.Clan, userData.Presence, gameMode);
        }

        private void SortInbox()
        {
            _inboxEntries.Sort(InboxComparer);
        }

        /// <summary>
        /// Orders newest first by computing b minus a: with a at 100 and b at 200 the result is
        /// 100, which is positive, so b sorts before a.
        /// </summary>
        private static int InboxComparer(InboxEntry a, InboxEntry b)
        {
            return (int)(b.CreatedTimestamp - a.CreatedTimestamp);
        }

        /// <summary>
        /// Shows elapsed time in whole minutes. With now at 1000 and CreatedTimestamp at 875, 125
        /// elapsed loses its remainder of 5 and becomes 120. Inactive entries are skipped.
        /// </summary>
        private static void UpdateClock(InboxEntry entry, long now)
        {
            if (entry.isActiveAndEnabled)
            {
                var timeElapsed = (int)(now - entry.CreatedTimestamp);
                timeElapsed -= timeElapsed % 60;

                entry.UpdateClock(timeElapsed);
            }
        }

        /// <summary>
        /// Resolves GameModeID through DataService; an unknown ID logs and returns null, as does a
        /// null presence.
        /// </summary>
        private GameMode GetGameMode(UserPresenceData presence)
        {
            GameMode gameMode = null;

            if (presence != null)
            {
                gameMode = DataService.GetGameMode(presence.GameModeID);
                if (gameMode == null)
                {
                    LogError("Could not find game mode: " + presence.GameModeID);
                }
            }

            return gameMode;
        }

        /// <summary>
        /// Each of the six request methods stores the entry in _processingEntry before the API call
        /// so that its callback can find it. Friend requests are keyed by the entry's user ID, clan
        /// invites by the invite's clan ID, and member requests by the sender's profile user ID.
        /// </summary>
        private void AcceptFriendRequest(InboxEntry entry)
        {
            _processingEntry = entry;
            APIService.AcceptFriend(entry.UserID, OnFriendAccepted);
        }

        private void DenyFriendRequest(InboxEntry entry)
        {
            _processingEntry = entry;
            APIService.DenyFriend(entry.UserID, OnFriendDenied);
        }

        private void AcceptClanInvite(InboxEntry entry)
        {
            _processingEntry = entry;
            APIService.AcceptClanInvite(entry.InboxData.Clan.ClanID, OnClanInviteAccepted);
        }

        private void DenyClanInvite(InboxEntry entry)
        {
            _processingEntry = entry;
            APIService.DenyClanInvite(entry.InboxData.Clan.ClanID, OnClanInviteDenied);
        }

        private void AcceptClanMember(InboxEntry entry)
        {
            _processingEntry = entry;
            APIService.AcceptClanMember(entry.InboxData.Profile.UserID, OnMemberRequestAccepted);
        }

        private void DenyClanMember(InboxEntry entry)
        {
            _processingEntry = entry;
            APIService.DenyClanMember(entry.InboxData.Profile.UserID, OnMemberRequestDenied);
        }

        /// <summary>
        /// Asks the entry to remove itself, then tells RemoteCache the message is read. A null
        /// entry is ignored, and a missing cache skips only the second step.
        /// </summary>
        private void MarkAsRead(InboxEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            selectedEntry.Remove();

            RemoteCache?.MarkAsRead(selectedEntry.InboxData);
        }

        /// <summary>
        /// Starts a room connection only when no join is running; further presses show a blocking
        /// message until a failure signal clears _isJoining.
        /// </summary>
        private void JoinGame(int roomID)
        {
            if (!_isJoining)
            {
                _isJoining = true;
                NeonService.ConnectWithRoomID(roomID, null);
            }
            else
            {
                BlockingMessage.Display("You are already joining a game.", 1.5F);
            }
        }

        private void RefreshEmptyText()
        {
            if (_emptyText == null)
            {
                return;
            }

            _emptyText.SetActive(_inboxEntries.Count == 0);
        }

        /// <summary>
        /// Updates the online state of the matching sender's entry, then re-sorts; it is ignored
        /// while the list is inactive because OnEnable rebuilds everything.
        /// </summary>
        private void OnFriendUpdated(RemoteUserData friend)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (friend == null)
            {
                LogError("friend is null");
                return;
            }

            for (int i = 0; i < _inboxEntries.Count; i++)
            {
                // Only the first entry for that user is updated; later entries from the same
                // sender keep their previous online state.
                if (_inboxEntries[i].UserID == friend.Profile.UserID)
                {
                    _inboxEntries[i].SetOnline(friend.Presence);
                    break;
                }
            }

            SortInbox();
        }

        /// <summary>
        /// Adds one entry for a new cache message, re-sorts so it falls into timestamp order, and
        /// hides the placeholder if it was showing.
        /// </summary>
        private void OnInboxMessageAdded(InboxData data)
        {
            AddMessage(data);
            SortInbox();
            RefreshEmptyText();
        }

        /// <summary>
        /// Despawns the first entry with this inbox ID; the placeholder is refreshed only when
        /// something was removed.
        /// </summary>
        private void OnInboxMessageRemoved(string inboxID)
        {
            for (int i = 0; i < _inboxEntries.Count; i++)
            {
                if (inboxID == _inboxEntries[i].InboxData.ID)
                {
                    DeleteMessage(_inboxEntries[i]);

                    RefreshEmptyText();
                    break;
                }
            }
        }

        /// <summary>
        /// Marks the message seen when the toggled entry reports that it is not maximized; the
        /// HasBeenSeen check stops MarkAsSeen from repeating for the same ID.
        /// </summary>
        private void OnMaximizeToggled(IMaximizableListElement selectedEntry)
        {
            if (selectedEntry is InboxEntry inboxEntry)
            {
                if (inboxEntry != null && !inboxEntry.IsMaximized && RemoteCache != null && !RemoteCache.HasBeenSeen(inboxEntry.InboxData.ID))
                {
                    RemoteCache.MarkAsSeen(inboxEntry.InboxData.ID);
                }
            }
        }

        /// <summary>
        /// Opens the Profile screen for the sender, collapses the entry and asks the omni menu to
        /// close.
        /// </summary>
        private void OnProfilePressed(InboxEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Profile, true, selectedEntry.UserID);
            selectedEntry.SetMaximized(false);
            OmniMenuStateSignal?.Fire(OmniMenuState.CloseRequested);

            // Only an accepted-friend-request notice is marked read by viewing the profile; other
            // types are left unread here.
            if (selectedEntry.MessageType == "friend-request-accepted")
            {
                MarkAsRead(selectedEntry);
            }
        }

        /// <summary>
        /// Request messages send a deny call whose callback marks them read; any other type is
        /// marked read at once.
        /// </summary>
        private void OnIgnorePressed(InboxEntry selectedEntry)
        {
            switch (selectedEntry.MessageType)
            {
                case "friend-request-received":
                    DenyFriendRequest(selectedEntry);
                    break;
                case "clan-invite-received":
                    DenyClanInvite(selectedEntry);
                    break;
                case "member-request-received":
                    DenyClanMember(selectedEntry);
                    break;
                default:
                    MarkAsRead(selectedEntry);
                    break;
            }
        }

        /// <summary>
        /// Request types send an accept call, a game invite joins its room, and an unknown type
        /// only logs.
        /// </summary>
        private void OnJoinPressed(InboxEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            switch (selectedEntry.MessageType)
            {
                case "friend-request-received":
                    AcceptFriendRequest(selectedEntry);
                    break;
                // Marks the invite read and closes the menu before joining, so both happen even
                // when JoinGame refuses because a join is already running.
                case "game-invite-received":
                    MarkAsRead(selectedEntry);
                    OmniMenuStateSignal?.Fire(OmniMenuState.CloseRequested);
                    JoinGame(selectedEntry.RoomID);
                    break;
                case "clan-invite-received":
                    AcceptClanInvite(selectedEntry);
                    break;
                case "member-request-received":
                    AcceptClanMember(selectedEntry);
                    break;
                default:
                    LogError("Unhandled message type: " + selectedEntry.MessageType);
                    break;
            }
        }

        /// <summary>
        /// On success, clears the pending entry when the response's FriendID matches it, but does
        /// not mark it read. A failure shows the error for 1.5 and keeps _processingEntry.
        /// </summary>
        private void OnFriendAccepted(RequestFriendResponse response)
        {
            if (response.Success)
            {
                // A mismatch, or no pending entry, logs and leaves _processingEntry unchanged.
                if (_processingEntry != null && response.Data.FriendID == _processingEntry.UserID)
                {
                    _processingEntry = null;
                }
                else
                {
                    LogError("Processing entry's user ID did not match the response's user ID");
                }
            }
            else
            {
                BlockingMessage.Display(response.Error.Message, 1.5F);
            }
        }

        /// <summary>
        /// Uses the same matching as OnFriendAccepted, but a matched success also marks the entry
        /// read.
        /// </summary>
        private void OnFriendDenied(RequestFriendResponse response)
        {
            if (response.Success)
            {
                if (_processingEntry != null && response.Data.FriendID == _processingEntry.UserID)
                {
                    MarkAsRead(_processingEntry);
                    _processingEntry = null;
                }
                else
                {
                    LogError("Processing entry's user ID did not match the response's user ID");
                }
            }
            else
            {
                BlockingMessage.Display(response.Error.Message, 1.5F);
            }
        }

        /// <summary>
        /// These three signal handlers keep _isJoining in step with joins started elsewhere: a
        /// request sets it, and either failure clears it.
        /// </summary>
        private void OnRequestingGame()
        {
            _isJoining = true;
        }

        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            _isJoining = false;
        }

        private void OnRequestingGameFailed()
        {
            _isJoining = false;
        }

        /// <summary>
        /// The four clan callbacks do not compare IDs. A success marks whatever _processingEntry
        /// holds as read and clears it, with MarkAsRead ignoring null. A failure shows the server
        /// error and keeps the pending entry.
        /// </summary>
        private void OnMemberRequestAccepted(Response response)
        {
            if (response.Success)
            {
                MarkAsRead(_processingEntry);
                _processingEntry = null;
            }
            else
            {
                BlockingMessage.Display(response.Error.Message, 1.5F);
            }
        }

        private void OnMemberRequestDenied(Response response)
        {
            if (response.Success)
            {
                MarkAsRead(_processingEntry);
                _processingEntry = null;
            }
            else
            {
                BlockingMessage.Display(response.Error.Message, 1.5F);
            }
        }

        private void OnClanInviteAccepted(Response response)
        {
            if (response.Success)
            {
                MarkAsRead(_processingEntry);
                _processingEntry = null;
            }
            else
            {
                BlockingMessage.Display(response.Error.Message, 1.5F);
            }
        }

        private void OnClanInviteDenied(Response response)
        {
            if (response.Success)
            {
                MarkAsRead(_processingEntry);
                _processingEntry = null;
            }
            else
            {
                BlockingMessage.Display(response.Error.Message, 1.5F);
            }
        }
    }
}
