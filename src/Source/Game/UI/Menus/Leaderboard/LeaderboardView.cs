/*
 * Drives a three-tab leaderboard menu (players, clans, friends) that registers with a leaderboard
 * context when shown and rebuilds the selected tab whenever new season data arrives through that
 * registration. Tick asks the context to update and feeds server time to the season clock. Player
 * rows come from a pooled factory, and every row is subscribed to the same three cached delegates
 * so ClearEntries can detach them before despawning. Profile and clan presses check the remote
 * cache first and only request full data when it is missing. When the data arrives, they push the
 * profile or clan roster screen. Friend presence updates from the cache refresh the online state
 * of rows while the friends tab is open.
 */
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Clan;
using System.Collections.Generic;
using SBM.Tickers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Spinner = Source.Game.UI.Spinner;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardView : MenuView, ITickable
    {
        private const int LeaderboardRefreshSeconds = 10 * 60;

        /// <summary>
        /// These indices match positions in _tabButtons, because OnTabPressed sets _tabIndex from a
        /// button's array position, so the inspector order must be players, clans, then friends.
        /// </summary>
        private const int PlayerTabIndex = 0;
        private const int ClanTabIndex = 1;
        private const int FriendTabIndex = 2;

        /// <summary>
        /// Shown in _refreshText while no leaderboard data has arrived yet.
        /// </summary>
        private const string LeaderboardRefreshText = "Leaderboard is refreshing";
        private const string NoFriendsText = "You have no friends";

        [Header("Buttons")]
        [SerializeField]
        private TabButton[] _tabButtons;

        [Header("References")]
        [SerializeField]
        private SeasonView _seasonView;

        /// <summary>
        /// Parent for rows on the players tab; friends rows go under _friendsScrollContents
        /// instead, but both share _leaderboardPlayerEntries.
        /// </summary>
        [SerializeField]
        private Transform _playerScrollContents;

        [SerializeField]
        private Transform _friendsScrollContents;

        [SerializeField]
        private ClanList _clanList;

        [SerializeField]
        private TMP_Text _refreshText;
        
        [SerializeField]
        private GameObject _clanButton;

        /// <summary>
        /// Setter-only injected properties store into private fields, which OnDestroy nulls out.
        /// </summary>
        [Inject]
        private IDataService DataService
        {
            set { _dataService = value; }
        }

        [Inject]
        private ILeaderboardContext LeaderboardContext
        {
            set { _leaderboardContext = value; }
        }

        [Inject]
        private ServerTime ServerTime
        {
            set { _serverTime = value; }
        }

        [Inject]
        private LeaderboardPlayerEntryFactory LeaderboardPlayerEntryFactory
        {
            set { _leaderboardPlayerEntryFactory = value; }
        }

        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private Spinner Spinner { get; set; }

        [Inject]
        private BlockingMessage Message { get; set; }

        [Inject]
        private IRankAtlas RankAtlas { get; set; }

        [Inject]
        private IBadgeAtlas BadgeAtlas { get; set; }

        [Inject]
        private ClanAtlas ClanAtlas { get; set; }

        [Inject]
        private BuildSettings BuildSettings { get; set; }

        private IDataService _dataService = null;
        private ServerTime _serverTime = null;

        private LeaderboardContextData _leaderboardData = null;
        private ILeaderboardContext _leaderboardContext = null;
        private LeaderboardPlayerEntryFactory _leaderboardPlayerEntryFactory = null;
        private List<LeaderboardPlayerEntry> _leaderboardPlayerEntries = null;
        /// <summary>
        /// Holds the Users array last rendered; OnSeasonDataReceived compares it by reference to
        /// skip rebuilding when the same array is delivered again.
        /// </summary>
        private ProfileData[] _shownUsers;

        /// <summary>
        /// Row whose profile or clan request is in flight, used by the callbacks to stop its
        /// spinner; profile and clan presses share it, so a later press replaces it.
        /// </summary>
        private LeaderboardPlayerEntry _pendingProfileEntry = null;
        private int _tabIndex = 0;

        /// <summary>
        /// Each delegate is created once in Awake so the exact instance added to a row can later be
        /// removed from it.
        /// </summary>
        private LeaderboardPlayerEntry.PlayerButtonPressed _onPlayerMaximizeToggled = null;
        private LeaderboardPlayerEntry.PlayerButtonPressed _onPlayerProfilePressed = null;
        private LeaderboardPlayerEntry.PlayerButtonPressed _onPlayerClanPressed = null;

        /// <summary>
        /// Only the first transition in presses the player tab button; later transitions reset
        /// _tabIndex to 0 without touching button selection.
        /// </summary>
        private bool _firstActivation = true;
        
        protected override void Awake()
        {
            base.Awake();

            _onPlayerMaximizeToggled = OnPlayerMaximizeToggled;
            _onPlayerProfilePressed = OnPlayerProfilePressed;
            _onPlayerClanPressed = OnPlayerClanPressed;
            _leaderboardPlayerEntries = new List<LeaderboardPlayerEntry>();

            if (_tabButtons.Length > 0)
            {
                for (int i = 0; i < _tabButtons.Length; ++i)
                {
                    _tabButtons[i].TabButtonPressed += OnTabPressed;
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            if (_leaderboardContext == null)
            {
                LogError($"{nameof(_leaderboardContext)} is null!");
            }

            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated += OnFriendUpdated;
            }

            // Hides the clan entry point when the clan feature is turned off in the build
            // settings.
            if (!BuildSettings.FeatureSettings.Clan)
            {
                _clanButton.SetActive(false);
            }
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            _tabIndex = 0;

            // The callback is registered before the update is requested so data delivered by the
            // update reaches OnSeasonDataReceived.
            if (_leaderboardContext != null)
            {
                _leaderboardContext.RegisterForLeaderboardUpdates(OnSeasonDataReceived);
                _leaderboardContext.UpdateLeaderboard();
            }

            if (_firstActivation)
            {
                _firstActivation = false;
                // If no data has arrived yet, this selects the button and shows the refreshing
                // text; the tab fills in later when OnSeasonDataReceived runs.
                OnTabPressed(_tabButtons[PlayerTabIndex]);
            }
        }

        public void Tick()
        {
            // Returns while the menu is hidden or disabled, so updates and clock refreshes only
            // happen while it is visible.
            if (!isActiveAndEnabled)
                return;
            
            _leaderboardContext.UpdateLeaderboard();
            
            bool result = _serverTime.TryGetServerTime(out long now);
            
            if (_leaderboardData != null)
            {
                // When server time is unavailable the clock is given 0 instead of the local time;
                // the clock is only touched once data exists.
                if (result)
                {
                    UpdateSeasonClock(now);
                }
                else
                {
                    UpdateSeasonClock(0);
                }
            }
        }

        protected override void OnMenuTransitionOut()
        {
            // Balances the registration made in OnMenuTransitionIn so a hidden menu is not rebuilt
            // by incoming data.
            if (_leaderboardContext != null)
            {
                _leaderboardContext.UnRegisterForLeaderboardUpdates(OnSeasonDataReceived);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_leaderboardContext != null)
            {
                _leaderboardContext.UnRegisterForLeaderboardUpdates(OnSeasonDataReceived);
            }

            for (int i = 0; i < _tabButtons.Length; ++i)
            {
                _tabButtons[i].TabButtonPressed -= OnTabPressed;
            }

            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated -= OnFriendUpdated;
            }

            // Returns every pooled row to the factory before the factory reference is cleared
            // below.
            ClearEntries();

            _dataService = null;
            _serverTime = null;
            _leaderboardData = null;
            _leaderboardContext = null;
            _leaderboardPlayerEntryFactory = null;
        }

        /// <summary>
        /// The switch reads _tabIndex, and the label text ends up empty (hidden), "no friends" when
        /// the friends list is empty, or the refreshing message when no data exists yet.
        /// </summary>
        private void PopulateTab(int index)
        {
            string refreshText = string.Empty;
            
            if (_leaderboardData != null)
            {
                // Despawns rows from both scroll lists because they share one list; the clan tab
                // uses _clanList and gets no player rows.
                ClearEntries();

                switch (_tabIndex)
                {
                    case PlayerTabIndex: // PLAYERS
                        _seasonView.Populate(_leaderboardData.SeasonData);
                        PopulatePlayers(_leaderboardData.Users, _playerScrollContents, false);
                        break;
                    case ClanTabIndex: // CLANS
                        _clanList.Populate(_leaderboardData.Clans);
                        break;
                    case FriendTabIndex: // FRIENDS
                        if (_leaderboardData.Friends.Length == 0)
                        {
                            refreshText = NoFriendsText;   
                        }
                        PopulatePlayers(_leaderboardData.Friends, _friendsScrollContents, true);
                        break;
                    default:
                        LogError($"Unknown tab index: {_tabIndex}");
                        break;
                }
            }
            else
            {
                refreshText = LeaderboardRefreshText;
            }

            if (_refreshText != null)
            {
                // An empty string hides the label entirely rather than showing a blank box.
                _refreshText.gameObject.SetActive(!string.IsNullOrEmpty(refreshText));
                _refreshText.text = refreshText;
            }
        }

        /// <summary>
        /// Builds one row per user with a known badge in array order, giving tied valor the same
        /// rank: valors 500, 500, 400 yield ranks 1, 1, 3 because ranking becomes i + 1 only when
        /// valor changes.
        /// </summary>
        private void PopulatePlayers(ProfileData[] users, Transform contentRoot, bool showOnlineStatus)
        {
            if (users == null || contentRoot == null)
            {
                return;
            }

            int ranking = 1;
            // Starting at -1 makes the first user compare unequal, so ranking becomes 1 at index
            // 0.
            int valor = -1;
            
            for (int i = 0, length = users.Length; i < length; ++i)
            {
                ProfileData userProfile = users[i];
                Badge badge = _dataService.GetBadge(userProfile.BadgeID);

                if (badge == null)
                {
                    // A user without a resolvable badge gets no row, but its index still counts,
                    // so later ranks keep their array positions.
                    continue;
                }

                if (valor != userProfile.Valor)
                {
                    ranking = i + 1;
                    valor = userProfile.Valor;
                }

                LeaderboardPlayerEntry leaderboardPlayerEntry = _leaderboardPlayerEntryFactory.Spawn();
                leaderboardPlayerEntry.MaximizeToggled += _onPlayerMaximizeToggled;
                leaderboardPlayerEntry.ProfilePressed += _onPlayerProfilePressed;
                leaderboardPlayerEntry.ClanPressed += _onPlayerClanPressed;
                // worldPositionStays false keeps the row's local layout values under the new
                // parent, and SetAsLastSibling keeps a reused pooled row in array order.
                leaderboardPlayerEntry.Transform.SetParent(contentRoot, false);
                leaderboardPlayerEntry.Transform.SetAsLastSibling();

                _leaderboardPlayerEntries.Add(leaderboardPlayerEntry);

                // The local user's row is flagged, and the online check below skips it.
                bool isLocalUser = _leaderboardContext.LocalUserID == userProfile.UserID;

                // Only can see status of friends
                bool isOnline = false;
                bool isInGame = false;
                // The clan is looked up for every row; when the cache has none, clan?.Clan passes
                // null to Populate.
                RemoteClanData clan = RemoteCache.GetClan(userProfile.ClanID);
                
                if (showOnlineStatus && !isLocalUser)
                {
                    if (RemoteCache != null && RemoteCache.IsFriend(userProfile.UserID))
                    {
                        RemoteUserData cachedUser = RemoteCache.GetCachedUser(userProfile.UserID);
                        // A non-null presence means online, and a non-zero RoomID on that presence
                        // means currently in a game.
                        isOnline = cachedUser.Presence != null;
                        isInGame = isOnline && cachedUser.Presence.RoomID != 0;
                    }
                }

                leaderboardPlayerEntry.gameObject.SetActive(true);
                leaderboardPlayerEntry.Populate(BadgeAtlas, ClanAtlas, RankAtlas, userProfile, clan?.Clan, ranking, isLocalUser, isOnline, isInGame);
            }
        }

        private void UpdateSeasonClock(long now)
        {
            if (_seasonView != null)
            {
                _seasonView.UpdateClock(now);
            }
        }
        
        private void ClearEntries()
        {
            // Each row is unsubscribed before despawning, because PopulatePlayers subscribes again
            // on reuse and a row left attached would invoke these handlers twice.
            if (_leaderboardPlayerEntries != null && _leaderboardPlayerEntries.Count > 0)
            {
                for (int i = 0, length = _leaderboardPlayerEntries.Count; i < length; ++i)
                {
                    _leaderboardPlayerEntries[i].MaximizeToggled -= _onPlayerMaximizeToggled;
                    _leaderboardPlayerEntries[i].ProfilePressed -= _onPlayerProfilePressed;
                    _leaderboardPlayerEntries[i].ClanPressed -= _onPlayerClanPressed;
                    _leaderboardPlayerEntryFactory.Despawn(_leaderboardPlayerEntries[i]);
                }
            }

            _leaderboardPlayerEntries.Clear();
        }

        private void OpenClanMenu(int clanID)
        {
            // Does nothing when no menu-request signal is set; otherwise it pushes the clan roster
            // screen with the clan ID as its context.
            if (_requestActiveMenuSignal == null)
            {
                return;
            }

            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.ClanRoster, true, clanID);
        }

        private void OnSeasonDataReceived(LeaderboardContextData leaderboardData)
        {
            // Ignores incomplete data and repeats of the Users array already shown, so the list is
            // not rebuilt needlessly.
            if (leaderboardData == null || leaderboardData.SeasonData == null || leaderboardData.Users == _shownUsers)
            {
                return;
            }

            _leaderboardData = leaderboardData;
            _shownUsers = leaderboardData.Users;
            PopulateTab(_tabIndex);
        }

        // TabButton Callbacks
        private void OnTabPressed(TabButton button)
        {
            // Selection changes only when the pressed button is not already selected, but the tab
            // is repopulated either way, so pressing the current tab rebuilds it; a button outside
            // the array leaves _tabIndex unchanged.
            if (!button.IsSelected)
            {
                button.Select();

                for (int i = 0; i < _tabButtons.Length; ++i)
                {
                    if (_tabButtons[i] != button)
                    {
                        _tabButtons[i].Deselect();
                    }
                }
            }

            for (int i = 0; i < _tabButtons.Length; ++i)
            {
                if (_tabButtons[i] == button)
                {
                    _tabIndex = i;
                    break;
                }
            }

            PopulateTab(_tabIndex);
        }

        // LeaderboardPlayerEntry Callbacks
        private void OnPlayerMaximizeToggled(LeaderboardPlayerEntry selectedEntry)
        {
            // Rows act as an accordion: opening one collapses any other maximized row, while
            // pressing an open row just collapses it.
            if (selectedEntry.IsMaximized)
            {
                selectedEntry.SetMaximized(false);
            }
            else
            {
                // Close all maximized entries besides the one we are opening
                selectedEntry.SetMaximized(true);

                for (int i = 0; i < _leaderboardPlayerEntries.Count; ++i)
                {
                    LeaderboardPlayerEntry leaderboardPlayerEntry = _leaderboardPlayerEntries[i];

                    if (leaderboardPlayerEntry != selectedEntry && leaderboardPlayerEntry.IsMaximized)
                    {
                        leaderboardPlayerEntry.SetMaximized(false);
                    }
                }
            }
        }

        private void OnPlayerProfilePressed(LeaderboardPlayerEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            _pendingProfileEntry = entry;

            Spinner?.SetIsSpinning( true, entry.ProfileSpinnerTarget);

            int userID = entry.Profile.UserID;

            // Only an Invalid cache state triggers a request; in any other state the cached user
            // is passed straight to the callback, so the spinner starts and stops in the same
            // call.
            if (RemoteCache?.GetUserState(userID) == UserStorageState.Invalid)
            {
                RemoteCache?.RequestFullUser(userID, OnFullProfileReceieved);
            }
            else
            {
                OnFullProfileReceieved(RemoteCache.GetCachedUser(userID));
            }
        }
        
        private void OnFullProfileReceieved(RemoteUserData data)
        {
            // Stops the spinner on the row recorded in _pendingProfileEntry, which the latest
            // profile or clan press may have replaced.
            Spinner?.SetIsSpinning(false, _pendingProfileEntry.ProfileSpinnerTarget, true);

            if (data != null)
            {
                // Pushes the profile screen with the user ID as its context; a null result shows a
                // message for 1.5 instead.
                _requestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Profile, true, data.Profile.UserID);
            }
            else
            {
                Message?.Display("Could not retrieve profile", 1.5f);
            }
        }

        private void OnFriendUpdated(RemoteUserData friend)
        {
            if (friend == null)
            {
                return;
            }

            // Look through this leaderboard players to see if one matches with the friend that has been updated
            if (_tabIndex == FriendTabIndex)
            {
                for (int i = 0; i < _leaderboardPlayerEntries.Count; ++i)
                {
                    if (_leaderboardPlayerEntries[i].Profile.UserID == friend.Profile.UserID)
                    {
                        bool isOnline = friend.Presence != null;
                        bool isInGame = isOnline && friend.Presence.RoomID != 0;
                        _leaderboardPlayerEntries[i].SetOnline(isOnline, isInGame);
                    }
                }
            }
        }

        private void OnPlayerClanPressed(LeaderboardPlayerEntry entry)
        {
            // Rows without clan data log an error instead of opening anything.
            if (entry.Clan == null)
            {
                LogError("Trying to open a clan roster with no clan data");
                return;
            }

            if (RemoteCache == null)
            {
                return;
            }

            _pendingProfileEntry = entry;

            int clanID = entry.Clan.ClanID;
            RemoteClanData remoteClanData = RemoteCache.GetClan(clanID);
            // The roster opens at once only when the cached clan is full and has its member list;
            // otherwise the full clan with members is requested and a spinner shows on the row.
            if (remoteClanData != null && remoteClanData.IsFullClan && remoteClanData.HasMemberList)
            {
                OpenClanMenu(clanID);
            }
            else
            {
                if (Spinner != null && entry.ClanSpinnerTarget != null)
                {
                    Spinner.SetIsSpinning( true, entry.ClanSpinnerTarget);
                }

                RemoteCache.RequestFullClanWithMembers(clanID, OnFullClanReceived);
            }
        }

        private void OnFullClanReceived(RemoteClanData data)
        {
            // The spinner is stopped on the pending row before the result is checked, so it stops
            // on both success and failure.
            if (Spinner != null && _pendingProfileEntry != null)
            {
                Spinner.SetIsSpinning( false, _pendingProfileEntry.ClanSpinnerTarget, true);
            }

            // The same full-clan-with-members test as OnPlayerClanPressed decides whether the
            // roster opens; otherwise an error message is displayed for 1.5.
            if (data != null && data.IsFullClan && data.HasMemberList)
            {
                OpenClanMenu(data.Clan.ClanID);
            }
            else if (Message != null)
            {
                Message.Display("Could not retrieve the clan", 1.5f);
            }
        }
    }
}
