/*
 * Fills the tray with one FriendEntry per friend that RemoteCache lists. Every entry is rebuilt
 * when the cache reports that the friend list changed, while a single user update repopulates only
 * the matching entry. PopulateEntry is the one place an entry gets its data, so both paths fill
 * presence, clan, game mode and the same-room flag alike. Profile and clan presses collapse the
 * entry, ask the tray to close and request a screen; join closes the tray and connects to the
 * friend's room.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.ZalbenexClientService;
using Source.Game.Atlases;
using Source.Game.UI.Menus;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// The omni tray's friends: an entry for each of the player's friends, with their presence, kept current as the
    /// friends change; the add button opens the user search. An entry's buttons open the friend's profile or clan, or
    /// join the friend's game.
    /// </summary>
    public sealed class FriendList : SBMBehaviour, IInitialize
    {
        [SerializeField] private Transform _scrollContents;
        [SerializeField] private PressedButton _addFriendButton;
        private MaximizableList<FriendEntry> _friendEntries;

        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private FriendEntryFactory FriendEntryFactory { get; set; }

        [Inject]
        private IBadgeAtlas BadgeAtlas { get; set; }

        [Inject]
        private ClanAtlas ClanAtlas { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        [Inject]
        private IZalbenexClientService ClientService { get; set; }

        [Inject]
        private OtherMenuSystem OtherMenuSystem { get; set; }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        [Inject]
        private OmniMenuStateSignal OmniMenuStateSignal { get; set; }

        [Inject]
        private INeonService NeonService { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // The serialized button may be unassigned; the null check then skips wiring it instead
            // of throwing.
            _addFriendButton?.onClick.AddListener(OnAddFriendPressed);
        }

        public void Initialize()
        {
            // Built before the cache subscriptions below, so Refresh and OnFriendUpdated always
            // find the list set when a cache event calls them.
            _friendEntries = new MaximizableList<FriendEntry>(_logger, _scrollContents, FriendEntryFactory);

            if (RemoteCache != null)
            {
                RemoteCache.FriendListChanged += Refresh;
                RemoteCache.UserUpdated += OnFriendUpdated;
            }

            // Fills the list once now; the cache events only report later changes.
            Refresh();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _addFriendButton?.onClick.RemoveListener(OnAddFriendPressed);

            // Unsubscribed before the references are dropped, so the cache stops calling into this
            // destroyed component.
            if (RemoteCache != null)
            {
                RemoteCache.FriendListChanged -= Refresh;
                RemoteCache.UserUpdated -= OnFriendUpdated;
            }

            RemoteCache = null;
            FriendEntryFactory = null;
            BadgeAtlas = null;
            ClanAtlas = null;
            DataService = null;
            ClientService = null;
            OtherMenuSystem = null;
            RequestActiveMenuSignal = null;
            OmniMenuStateSignal = null;
            NeonService = null;
        }

        /// <summary>
        /// Rebuilds from scratch: with three entries shown and two friends cached, handlers come
        /// off all three, Clear runs, then two entries are spawned, subscribed and filled. Removing
        /// handlers first keeps a cleared entry from still calling into this list.
        /// </summary>
        private void Refresh()
        {
            for (int i = 0; i < _friendEntries.Count; i++)
            {
                _friendEntries[i].ProfilePressed -= OnProfilePressed;
                _friendEntries[i].ClanPressed -= OnClanPressed;
                _friendEntries[i].JoinPressed -= OnJoinPressed;
            }

            _friendEntries.Clear();

            var friends = RemoteCache.GetFriends();
            for (int i = 0; i < friends.Count; i++)
            {
                FriendEntry entry = _friendEntries.Spawn();
                entry.ProfilePressed += OnProfilePressed;
                entry.ClanPressed += OnClanPressed;
                entry.JoinPressed += OnJoinPressed;
                // Each item from GetFriends is looked up in the cache; the entry's handlers are
                // attached before it is filled.
                PopulateEntry(entry, RemoteCache.GetCachedUser(friends[i]));
            }
        }

        private void PopulateEntry(FriendEntry entry, RemoteUserData friend)
        {
            UserPresenceData presence = friend.Presence;
            // A null presence means offline and RoomID 0 means online outside a room; only a
            // nonzero room counts as in a game.
            bool inGame = presence != null && presence.RoomID != 0;
            var clan = RemoteCache.GetClan(friend.Profile.ClanID);

            entry.gameObject.SetActive(true);
            // The game mode is looked up only for a friend in a game. The last argument says
            // whether the local client shares that room: friend and ClientService both in room 57
            // gives true, while a friend in room 0 or a null ClientService gives false.
            entry.Populate(BadgeAtlas, ClanAtlas, friend.Profile, clan == null ? null : clan.Clan, presence,
                inGame ? DataService.GetGameMode(presence.GameModeID) : null,
                inGame && ClientService != null && ClientService.RoomID == presence.RoomID);
        }

        /// <summary>
        /// Matches on UserID and repopulates only the first match; updates for users with no entry
        /// change nothing.
        /// </summary>
        private void OnFriendUpdated(RemoteUserData friend)
        {
            for (int i = 0; i < _friendEntries.Count; i++)
            {
                if (_friendEntries[i].Profile.UserID == friend.Profile.UserID)
                {
                    PopulateEntry(_friendEntries[i], friend);
                    break;
                }
            }
        }

        private void OnAddFriendPressed()
        {
            OtherMenuSystem?.Open<AddFriendList>();
        }

        /// <summary>
        /// Collapses the entry before the tray closes, then scrolls to the friend's profile by user
        /// id.
        /// </summary>
        private void OnProfilePressed(FriendEntry entry)
        {
            entry.SetMaximized(false);
            OmniMenuStateSignal?.Fire(OmniMenuState.CloseRequested);
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Profile, true, entry.Profile.UserID);
        }

        private void OnClanPressed(FriendEntry entry)
        {
            entry.SetMaximized(false);
            OmniMenuStateSignal?.Fire(OmniMenuState.CloseRequested);
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanRoster, true, entry.Profile.ClanID);
        }

        /// <summary>
        /// Unlike the profile and clan presses, this leaves the entry's maximized state alone.
        /// </summary>
        private void OnJoinPressed(FriendEntry entry)
        {
            OmniMenuStateSignal?.Fire(OmniMenuState.CloseRequested);
            NeonService?.ConnectWithRoomID(entry.RoomID, null);
        }
    }
}
