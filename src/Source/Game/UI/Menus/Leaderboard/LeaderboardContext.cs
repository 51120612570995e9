/*
 * Caches leaderboard data from the season endpoint and hands it to registered listeners.
 * UpdateLeaderboard decides whether to call the API or reuse cached data. It uses server time, the
 * season end date and a ten-minute refresh window for this. OnCurrentSeasonReceived converts the
 * response into rank-sorted user and clan arrays. It also builds a valor-sorted list of friends
 * plus the local player, stores the refresh time and notifies listeners. Only one request is in
 * flight at a time.
 */
using System;
using System.Collections.Generic;

using SBM.DependencyInjection;
using SBM.Logging;

using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardContext : ILeaderboardContext
    {
        /// <summary>
        /// Minimum gap between refreshes, in the same units as server time: 60 × 10 = 600 seconds.
        /// </summary>
        private const int LeaderboardRefreshSeconds = 60 * 10;

        private IClientAPIService _apiService;
        private IPlayerCache _playerCache;
        private ServerTime _serverTime;

        private LeaderboardReceivedHandler _eventHandler;

        private LeaderboardContextData _leaderboardData;

        /// <summary>
        /// Set when a request is sent and cleared when the response arrives. While set,
        /// UpdateLeaderboard ignores calls.
        /// </summary>
        private bool _waitingForResponse;
        /// <summary>
        /// Starts at 0, so the first call with a valid server time always passes the time check.
        /// </summary>
        private long _lastRefreshTime;

        [Inject]
        private IClientAPIService ApiService { set => _apiService = value; }
        [Inject]
        private IPlayerCache PlayerCache { set => _playerCache = value; }
        [Inject]
        private ServerTime ServerTime { set => _serverTime = value; }

        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private ISBMLog Logger { get; set; }

        public int LocalUserID { get => _playerCache.UserData.Profile.UserID; }
        public LeaderboardContextData CachedLeaderboardData { get => _leaderboardData; }
        public bool IsNewSeason { get; set; }

        public LeaderboardContext()
        {
            _leaderboardData = new LeaderboardContextData();
        }

        public void RegisterForLeaderboardUpdates(LeaderboardReceivedHandler onSeasonDataReceived)
        {
            _eventHandler += onSeasonDataReceived;

        }

        public void UnRegisterForLeaderboardUpdates(LeaderboardReceivedHandler onSeasonDataReceived)
        {
            _eventHandler -= onSeasonDataReceived;
        }

        /// <summary>
        /// Does nothing when there are no listeners or a request is pending. If server time is
        /// unavailable, listeners get the cached data, which is empty before the first success.
        /// </summary>
        public void UpdateLeaderboard()
        {
            if (_eventHandler != null && !_waitingForResponse)
            {
                bool validServerTime = _serverTime.TryGetServerTime(out long serverNow);

                // A new season counts as started when no season data exists yet or the server time
                // has passed the season's EndDate.
                bool newSeasonStarted = validServerTime && (_leaderboardData.SeasonData == null || serverNow > _leaderboardData.SeasonData.EndDate);

                // For example, with a last refresh at 1000 and a server time of 1500, 1500 > 1600
                // fails, so cached data is sent. At 1700 a new request is made.
                bool shouldUpdate = validServerTime && (newSeasonStarted || serverNow > _lastRefreshTime + LeaderboardRefreshSeconds);

                if (shouldUpdate)
                {
                    _waitingForResponse = true;
                    // IsNewSeason is set when the request is sent, before any response arrives.
                    IsNewSeason = newSeasonStarted;
                    _apiService.GetCurrentSeason(OnCurrentSeasonReceived);
                }
                else
                {
                    NotifyListeners();
                }
            }
        }

        private void NotifyListeners()
        {
            if (_eventHandler != null)
            {
                _eventHandler.Invoke(_leaderboardData);
            }
        }

        /// <summary>
        /// Friends missing from the remote cache are logged and skipped. The capacity of count + 1
        /// leaves room for the local player, who is always appended.
        /// </summary>
        private ProfileData[] GetFriendsAndYourself()
        {
            List<int> friends = RemoteCache.GetFriends();

            List<ProfileData> entriestList = new List<ProfileData>(friends.Count + 1);

            for (int i = 0; i < friends.Count; i++)
            {
                RemoteUserData user = RemoteCache.GetCachedUser(friends[i]);
                if (user != null)
                {
                    entriestList.Add(user.Profile);
                }
                else
                {
                    Logger.LogError("Friend has no profile");
                }
            }

            entriestList.Add(_playerCache.UserData.Profile);

            // Sorts by descending valor, so the highest-valor entry comes first.
            entriestList.Sort((ProfileData a, ProfileData b) => b.Valor - a.Valor);

            return entriestList.ToArray();
        }

        private ProfileData[] ToProfileDataList(UserProfile[] profiles)
        {
            // Sorts the response array itself in place by ascending rank before converting it, so
            // rank 1 comes first.
            Array.Sort(profiles, (UserProfile a, UserProfile b) => a.rank - b.rank);

            ProfileData[] convertedProfiles = new ProfileData[profiles.Length];
            for (int i = 0; i < profiles.Length; i++)
            {
                UserProfile userProfile = profiles[i];
                convertedProfiles[i] = new ProfileData
                {
                    UserID      = userProfile.UserID,
                    Alias       = userProfile.Alias,
                    Valor       = userProfile.Valor,
                    LevelID     = userProfile.LevelID,
                    BadgeID     = userProfile.BadgeID,
                    AvatarID    = userProfile.AvatarID,
                    ClanID      = userProfile.ClanID
                };
            }
            return convertedProfiles;
        }

        private ClanData[] ToClanDataList(ClanProfile[] clans)
        {
            Array.Sort(clans, (ClanProfile a, ClanProfile b) => a.rank - b.rank);

            ClanData[] convertedClans = new ClanData[clans.Length];
            for (int i = 0; i < clans.Length; i++)
            {
                ClanProfile clanProfile = clans[i];
                convertedClans[i] = new ClanData
                {
                    ClanID      = clanProfile.ClanID,
                    Valor       = clanProfile.Valor,
                    Name        = clanProfile.Name,
                    tag         = clanProfile.Tag,
                    TagSymbol   = clanProfile.TagSymbol,
                    TagColor1   = clanProfile.TagColor1,
                    TagColor2   = clanProfile.TagColor2,
                    MemberAmount = clanProfile.MemberAmount,
                };
            }
            return convertedClans;
        }

        /// <summary>
        /// The pending flag is cleared before the success check, so a failed response allows a
        /// retry. On failure the cached data and last refresh time stay as they were, but listeners
        /// are still notified.
        /// </summary>
        private void OnCurrentSeasonReceived(CurrentSeasonResponse response)
        {
            _waitingForResponse = false;

            if (response.Success)
            {
                LeaderboardData data = response.Data;

                _leaderboardData.SeasonData = data.SeasonData;
                _leaderboardData.Users = ToProfileDataList(data.Users);
                _leaderboardData.Clans = ToClanDataList(data.Clans);
                _leaderboardData.Friends = GetFriendsAndYourself();

                // Records when this refresh happened, which starts the next ten-minute window.
                _serverTime.TryGetServerTime(out _lastRefreshTime);
            }

            NotifyListeners();
        }
    }

    /// <summary>
    /// Stores the last successful response; every property stays null until one arrives.
    /// </summary>
    public class LeaderboardContextData
    {
        public SeasonData SeasonData { set; get; }

        public ProfileData[] Users { get; set; }

        public ClanData[] Clans { get; set; }

        public ProfileData[] Friends { get; set; }
    }
}
