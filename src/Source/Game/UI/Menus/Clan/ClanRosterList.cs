/*
 * Shows a clan's members as a scrollable list of entries ranked by Valor, and keeps that list
 * current. Initialize must run first: it creates the entry list and subscribes to RemoteCache
 * events that add, refresh or remove rows while the component is active and enabled. Populate
 * clears the old rows, spawns one entry per user ID from cached user data, then Sort orders the
 * rows and assigns ranks. Each entry's button events are wired when it spawns and unwired before
 * it is cleared or despawned, and they lead to profile navigation, kick confirmation, friend
 * requests or joining a room.
 */
using System;
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;
using Source.Game.Atlases;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanRosterList : SBMBehaviour, IInitialize
    {
        [Inject] private ClanRosterEntryFactory ClanRosterEntryFactory { get; set; }
        [Inject] private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }
        [Inject] private ClanAtlas ClanAtlas { get; set; }
        [Inject] private IBadgeAtlas BadgeAtlas { get; set; }
        [Inject] private IRankAtlas RankAtlas { get; set; }
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private Spinner Spinner { get; set; }
        [Inject] private BlockingMessage Message { get; set; }
        [Inject] private IMessageBox MessageBox { get; set; }
        [Inject] private IClientAPIService APIService { get; set; }
        [Inject] private INeonService NeonService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }

        [SerializeField] private Transform _scrollContents;

        /// <summary>
        /// Spawned rows; after each Sort they are in descending Valor order, and other handlers
        /// find rows by scanning for a UserID.
        /// </summary>
        private MaximizableList<ClanRosterEntry> _entries;
        private ClanData _clan;
        /// <summary>
        /// The row whose friend request is awaiting a server reply; it is set inside the reply
        /// callback so OnFriendAdded can re-populate that row.
        /// </summary>
        private ClanRosterEntry _pendingEntry;

        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
            // Every other method reads _entries, so none of them can run before Initialize.
            _entries = new MaximizableList<ClanRosterEntry>(_logger, _scrollContents, ClanRosterEntryFactory);

            // Without an injected RemoteCache the list is still built but gets no live updates.
            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated += OnUserUpdated;
                RemoteCache.ClanMemberAdded += OnClanMemberAdded;
                RemoteCache.ClanJoined += OnClanJoined;
                RemoteCache.ClanMemberRemoved += OnClanMemberRemoved;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated -= OnUserUpdated;
                RemoteCache.ClanMemberAdded -= OnClanMemberAdded;
                RemoteCache.ClanJoined -= OnClanJoined;
                RemoteCache.ClanMemberRemoved -= OnClanMemberRemoved;
            }

            // Unwires the row handlers while the list still exists; the injected references are
            // dropped afterwards.
            Clear();

            ClanRosterEntryFactory = null;
            RequestActiveMenuSignal = null;
            ClanAtlas = null;
            BadgeAtlas = null;
            RankAtlas = null;
            RemoteCache = null;
            Spinner = null;
            Message = null;
            MessageBox = null;
            APIService = null;
            NeonService = null;

            PlayerCache = null;
        }

        /// <summary>
        /// Handlers are removed from each row before the list is cleared, so a row that is reused
        /// later does not call back into this roster twice.
        /// </summary>
        private void Clear()
        {
            for (int ei = 0; ei < _entries.Count; ei++)
            {
                _entries[ei].ViewProfilePressed -= OnViewProfilePressed;
                _entries[ei].KickPressed -= OnKickPressed;
                _entries[ei].AddFriendPressed -= OnAddFriendPressed;
                _entries[ei].JoinPressed -= OnJoinPressed;
            }

            _entries.Clear();
        }

        public void Populate(ClanData clan, List<int> userIDs)
        {
            _clan = clan;
            // Sets the clan before spawning so that each PopulateEntry passes the new clan to its
            // row.
            Clear();

            for (int i = 0; i < userIDs.Count; i++)
            {
                SpawnEntry(userIDs[i]);
            }

            Sort();
        }

        private void Sort()
        {
            // Sort by Valor
            _entries.Sort((a, b) => { return b.ProfileData.Valor - a.ProfileData.Valor; });

            // Tied players share a rank and the next rank skips the tied places, so Valor values
            // 500, 500, 300 give ranks 1, 1, 3.
            int rank = 1;
            int prevValor = -1;

            for (int ei = 0; ei < _entries.Count; ei++)
            {
                if (prevValor != _entries[ei].ProfileData.Valor)
                {
                    // The first row always gets rank 1, because rank starts at 1 and ei + 1 is
                    // also 1.
                    rank = ei + 1;
                    prevValor = _entries[ei].ProfileData.Valor;
                }

                _entries[ei].SetRank(rank);
            }
        }

        private void SpawnEntry(int userID)
        {
            ClanRosterEntry entry = _entries.Spawn();
            entry.ViewProfilePressed += OnViewProfilePressed;
            entry.KickPressed += OnKickPressed;
            entry.AddFriendPressed += OnAddFriendPressed;
            entry.JoinPressed += OnJoinPressed;

            PopulateEntry(entry, userID);
        }

        /// <summary>
        /// Rebuilds a row from the cache. Friend status comes from the friend list, and a pending
        /// request from a cached "friend-request-sent" message from that user.
        /// </summary>
        private void PopulateEntry(ClanRosterEntry entry, int userID)
        {
            if (entry == null)
            {
                LogError("Null entry");
                return;
            }

            RemoteUserData userData = RemoteCache.GetCachedUser(userID);

            bool isFriend = RemoteCache.IsFriend(userData.Profile.UserID);
            bool isRequestingToBeFriend = RemoteCache.GetMessageFromUserOfType(userData.Profile.UserID, "friend-request-sent") != null;

            // Passes the viewing player's own profile, or null when no PlayerCache is injected.
            entry.Populate(ClanAtlas, BadgeAtlas, RankAtlas, userData.Profile, _clan, userData.Presence, PlayerCache?.UserData.Profile, isFriend, isRequestingToBeFriend);
        }

        private void JoinGame(int roomID)
        {
            NeonService.ConnectWithRoomID(roomID, null);
        }

        private void OnViewProfilePressed(ClanRosterEntry entry)
        {
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Profile, true, entry.ProfileData.UserID);
        }

        private void OnKickPressed(ClanRosterEntry entry)
        {
            if (MessageBox != null)
            {
                // The removal request is sent only from the confirm callback, so a cancelled
                // dialog sends nothing.
                string message = $"Are you sure you want to kick {entry.ProfileData.Alias}?";

                MessageBox.Show("KICK", message, MessageBoxType.ConfirmCancelX, "CONFIRM", "CANCEL", () =>
                {
                    // Its reply only reports errors; the row itself is removed by the int
                    // overload, which is subscribed to RemoteCache.ClanMemberRemoved.
                    APIService.RemoveClanMember(entry.ProfileData.UserID, OnClanMemberRemoved);
                });
            }
        }

        /// <summary>
        /// This overload takes the kick reply, not the cache event; it only shows a server error on
        /// failure.
        /// </summary>
        private void OnClanMemberRemoved(Response response)
        {
            if (!response.Success)
            {
                Message.DisplayServerError(response);
            }
        }

        private void OnAddFriendPressed(ClanRosterEntry entry)
        {
            // Stored since we will re-populate this entry after our refresh from the server (necessary to get isFriend == true)
            APIService.AddFriend(entry.ProfileData.UserID, response =>
            {
                // The row is captured by the lambda and stored only when the reply arrives.
                _pendingEntry = entry;
                OnFriendAdded(response);
            });
        }

        private void OnFriendAdded(RequestFriendResponse response)
        {
            if (response.Success)
            {
                if (Message != null)
                {
                    Message.Display("Friend request sent", 1.5f);
                }

                // Re-populating reads the updated cache, so the row can show the sent request;
                // Sort then runs again to keep the ranks.
                PopulateEntry(_pendingEntry, _pendingEntry.ProfileData.UserID);
                _pendingEntry = null;
                Sort();
            }
            else
            {
                Message.DisplayServerError(response);
            }
        }

        private void OnJoinPressed(ClanRosterEntry entry)
        {
            // A member with no presence data has no room to join, so the press is ignored.
            if (entry.Presence != null)
            {
                JoinGame(entry.Presence.RoomID);
            }
        }

        private void OnViewClanPressed(ClanRosterEntry element)
        {
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanRoster, true, _clan.ClanID);
        }

        private void OnUserUpdated(RemoteUserData user)
        {
            // Cache updates that arrive while hidden are skipped; the rows are rebuilt on the next
            // Populate.
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Only the first row with a matching UserID is refreshed.
            for (int i = 0; i < _entries.Count; i++)
            {
                if (_entries[i].ProfileData.UserID == user.Profile.UserID)
                {
                    PopulateEntry(_entries[i], user.Profile.UserID);
                    break;
                }
            }
        }

        private void OnClanMemberAdded(RemoteUserData user)
        {
            // Adds a row only for a user whose ClanID matches the displayed clan.
            if (!isActiveAndEnabled || _clan == null || user.Profile.ClanID != _clan.ClanID)
            {
                return;
            }

            // A user who already has a row is not added again, so repeated events cannot duplicate
            // rows.
            bool isDisplayingUser = false;

            for (int i = 0; i < _entries.Count; i++)
            {
                if (_entries[i].ProfileData.UserID == user.Profile.UserID)
                {
                    isDisplayingUser = true;
                    break;
                }
            }

            if (!isDisplayingUser)
            {
                SpawnEntry(user.Profile.UserID);
                Sort();
            }
        }

        // The player's own join fires ClanJoined, not ClanMemberAdded
        private void OnClanJoined()
        {
            // Looks up the local player in the remote cache so their own join goes through the
            // same clan-match and duplicate checks.
            OnClanMemberAdded(RemoteCache.GetCachedUser(PlayerCache.UserData.Profile.UserID));
        }

        private void OnClanMemberRemoved(int userID)
        {
            // Unlike the add handler, this does not compare clans; any displayed row with the user
            // ID is removed.
            if (!isActiveAndEnabled || _clan == null)
            {
                return;
            }

            for (int i = 0; i < _entries.Count; i++)
            {
                if (_entries[i].ProfileData.UserID == userID)
                {
                    _entries[i].ViewProfilePressed -= OnViewProfilePressed;
                    _entries[i].KickPressed -= OnKickPressed;
                    _entries[i].AddFriendPressed -= OnAddFriendPressed;
                    _entries[i].JoinPressed -= OnJoinPressed;
                    // After DespawnAt the later indices shift, so the loop stops here, and Sort
                    // re-ranks the remaining rows.
                    _entries.DespawnAt(i);

                    Sort();
                    break;
                }
            }
        }
    }
}
