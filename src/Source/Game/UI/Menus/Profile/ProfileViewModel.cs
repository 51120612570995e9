/*
 * Backs the profile screen for either the local player or another user, reading stats from a
 * ProfileData and relationship state from the remote cache. SetBasicProfile must run first: it
 * picks the profile from the player cache or from the cached remote users, and it records any
 * friend request that user has sent. RequestFullUser then fetches the full remote user, replaces
 * the profile and stores the user that JoinGame and InviteToClan read. The friend, clan and join
 * actions forward to the API service, the remote cache or the Neon service and pass each response
 * to the caller's handler. Initialize subscribes to remote user updates and Dispose unsubscribes.
 */
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.User;
using SBM.DependencyInjection;

namespace Source.Game.UI.Menus.Profile
{
    internal class ProfileViewModel : IProfileViewModel, IInitialize, System.IDisposable
    {
        #region IProfileViewModel Members

        /// <summary>
        /// Raised for every user update the remote cache reports, not only for the profile being
        /// shown, so handlers must compare user IDs themselves.
        /// </summary>
        public event FullUserReceivedHandler UserUpdated;

        #endregion IProfileViewModel Members

        #region Injected methods, fields, properties

#pragma warning disable 649
        [Inject] private IDataService DataService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private SBM.Logging.ISBMLog Logger { get; set; }
        [Inject] private IClientAPIService APIService { get; set; }
        [Inject] private INeonService NeonService { get; set; }
#pragma warning restore 649

        #endregion Injected methods, fields, properties

        /// <summary>
        /// Null until SetBasicProfile finds a profile; every stat property reads it directly, so
        /// they only work after that call.
        /// </summary>
        private ProfileData _profile;
        /// <summary>
        /// The full remote user, set only by RequestFullUser's callback or by a matching
        /// OnUserUpdated; JoinGame and InviteToClan depend on it.
        /// </summary>
        private RemoteUserData _user;
        /// <summary>
        /// Set by SetBasicProfile even when no profile was found; RequestFullUser refuses to run
        /// until it is true.
        /// </summary>
        private bool _hasSetBasicProfile;
        /// <summary>
        /// The friend-request-received message captured by SetBasicProfile; a successful accept or
        /// any reject clears it.
        /// </summary>
        private InboxData _friendRequestMessage;

        public long TotalTime
        {
            get { return _profile.TotalTime; }
        }

        public int BestMedals
        {
            get { return _profile.BestMedals; }
        }

        public int BestKillStreak
        {
            get { return _profile.BestKillStreak; }
        }

        public int BestKills
        {
            get { return _profile.BestKills; }
        }

        public int BestScore
        {
            get { return _profile.BestScore; }
        }

        public float ArmoryCompletionRatio
        {
            // Both operands are cast to float so the division keeps its fraction: 30 unlocks of
            // 120 gives 0.25. A count of 0 yields Infinity, or NaN when unlocks are also 0, rather
            // than an exception.
            get { return ((float)_profile.TotalArmoryUnlocks / (float)DataService.TotalArmoryCount); }
        }

        public int TotalKills
        {
            get { return _profile.TotalKills; }
        }

        public int TotalAssists
        {
            get { return _profile.TotalAssists; }
        }

        public int TotalDeaths
        {
            get { return _profile.TotalDeaths; }
        }

        public float AverageAccuracy
        {
            get { return _profile.AverageAccuracy; }
        }

        public float KillDeathRound1
        {
            get { return _profile.KillDeathRound1; }
        }

        public float KillDeathRound2
        {
            get { return _profile.KillDeathRound2; }
        }

        public float KillDeathRound3
        {
            get { return _profile.KillDeathRound3; }
        }

        public float KillDeathRound4
        {
            get { return _profile.KillDeathRound4; }
        }

        public float KillDeathRound5
        {
            get { return _profile.KillDeathRound5; }
        }

        public float AverageKDRatio
        {
            get { return _profile.AverageKDRatio; }
        }

        public string WinLossHistory
        {
            get { return _profile.WinLossHistory; }
        }

        public int TotalTies
        {
            get { return _profile.TotalTies; }
        }

        public int TotalGames
        {
            get { return _profile.TotalGames; }
        }

        public int TotalLosses
        {
            get { return _profile.TotalLosses; }
        }

        public int TotalWins
        {
            get { return _profile.TotalWins; }
        }

        public string ValorRanked
        {
            get { return _profile.ValorRanked; }
        }

        public int Valor
        {
            get { return _profile.Valor; }
        }

        public string Alias
        {
            get { return _profile.Alias; }
        }

        public int Level
        {
            get { return _profile.LevelID; }
        }

        public int XP
        {
            get
            {
                // XP is reported as progress within the current level: with 1500 total XP and 1000
                // required to reach this level, the result is 500.
                var lastLevel = DataService.GetLevel(Level);
                return _profile.XP - lastLevel.XPRequireed;
            }
        }

        public int XPRequired
        {
            get
            {
                // The span of the current level is the next level's requirement minus this one's,
                // so 2000 and 1000 give 1000. When the data service has no next level, -1 is
                // returned instead.
                var nextLevel = DataService.GetLevel(Level + 1);
                if (nextLevel == null){ return -1;} //in case you hit the extent of the levels
                var lastLevel = DataService.GetLevel(Level);

                return nextLevel.XPRequireed - lastLevel.XPRequireed;
            }
        }

        public bool IsSelf
        {
            // Compares against the local player's profile in the player cache, so both profiles
            // must be set.
            get { return _profile.UserID == GetLocalProfile().UserID; }
        }

        public bool IsFriend
        {
            get { return RemoteCache.IsFriend(_profile.UserID); }
        }

        public bool IsRequestingToBeFriend
        {
            // Unlike HasSentFriendRequest, which queries the cache on every read, this reflects
            // the message captured by the last SetBasicProfile call. It changes only when
            // accepting or rejecting clears it.
            get { return _friendRequestMessage != null; }
        }

        public bool HasSentFriendRequest
        {
            get { return RemoteCache.GetMessageFromUserOfType(_profile.UserID, "friend-request-sent") != null; }
        }

        public bool HasInvitedToClan
        {
            get { return RemoteCache.GetMessageFromUserOfType(_profile.UserID, "clan-invite-sent") != null; }
        }

        #region Initialize and Dispose

        public void Initialize()
        {
            // Lets cached user refreshes reach UserUpdated. Dispose must undo it, or the cache
            // keeps a reference to this view model.
            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated += OnUserUpdated;
            }
        }

        public void Dispose()
        {
            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated -= OnUserUpdated;
            }
        }

        #endregion Initialize and Dispose

        #region Public methods

        public float GetChallengeCompletionRatio()
        {
            // Same float division as ArmoryCompletionRatio: 5 unlocks out of 20 levels gives 0.25.
            return (float)_profile.TotalChallengeUnlocks / (float)DataService.TotalChallengeLevelCount;
        }

        public Weapon GetTopWeapon()
        {
            int topWeaponID = _profile.TopWeapon;
            // A top weapon ID of 0 is replaced with ID 2 before the lookup, so the data service is
            // never asked for weapon 0.
            if (topWeaponID == 0)
            {
                topWeaponID = 2;
            }
            return DataService.GetWeapon(topWeaponID);
        }

        public Badge GetBadge()
        {
            return DataService.GetBadge(_profile.BadgeID);
        }

        public Medal GetTopMedal()
        {
            return DataService.GetMedal(_profile.TopMedal);
        }

        public GameMode GetGameMode(int gameModeID)
        {
            return DataService.GetGameMode(gameModeID);
        }

        public ClanData GetClan()
        {
            ClanData clan = null;
            // The cache returns a wrapper, or null when the clan is not cached; only its Clan is
            // handed back.
            var clanData = RemoteCache.GetClan(_profile.ClanID);
            if (clanData != null)
            {
                clan = clanData.Clan;
            }
            return clan;
        }

        public ClanData GetLocalClan()
        {
            ClanData clan = null;
            var clanData = PlayerCache.UserData.ClanData;
            if (clanData != null)
            {
                clan = clanData.Clan;
            }
            return clan;
        }

        public ProfileData GetProfile()
        {
            return _profile;
        }

        public ProfileData GetLocalProfile()
        {
            return PlayerCache.UserData.Profile;
        }

        public void SetBasicProfile(int userID)
        {
            // Set before the lookup, so RequestFullUser is unlocked even when no profile is found.
            _hasSetBasicProfile = true;

            // A user ID of 0 selects the local player's own profile.
            if (userID == 0)
            {
                _profile = GetLocalProfile();
            }
            else
            {
                // Only users already in the remote cache are found; on a miss, _profile keeps
                // whatever it held before.
                var user = RemoteCache.GetCachedUser(userID);
                if (user != null)
                {
                    _profile = user.Profile;
                }
            }

            // A received friend request is only looked up for other users who are not yet friends.
            // In every other case the stored message is cleared.
            if (!IsSelf && !IsFriend)
            {
                _friendRequestMessage = RemoteCache.GetMessageFromUserOfType(_profile.UserID, "friend-request-received");
            }
            else
            {
                _friendRequestMessage = null;
            }
        }

        public void RequestFullUser(RemoteCache.RequestFullHandler onFullUserReceived)
        {
            if (!_hasSetBasicProfile)
            {
                Logger.LogError("You must call SetBasicProfile to be able to request the full user");
                return;
            }

            // The callback stores the result even when it is null, but replaces _profile only with
            // a non-null user's profile. If the fetch fails, the stats keep showing the basic
            // profile.
            RemoteCache.RequestFullUser(_profile.UserID, delegate (RemoteUserData r)
            {
                _user = r;
                if (r != null)
                {
                    _profile = r.Profile;
                }
                onFullUserReceived(r);
            });
        }

        public void RequestFullClan(RemoteCache.RequestFullClanHandler onFullClanReceived)
        {
            // Uses the clan ID of the current profile, which a completed RequestFullUser may have
            // refreshed.
            RemoteCache.RequestFullClanWithMembers(_profile.ClanID, onFullClanReceived);
        }

        public void AddFriend(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            APIService.AddFriend(_profile.UserID, onResponse.Invoke);
        }

        public void RemoveFriend(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            // Adding a friend goes straight to the API service, while removing one goes through
            // the remote cache.
            RemoteCache.RemoveFriend(_profile.UserID, onResponse.Invoke);
        }

        public void AcceptFriend(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            // Without a received request no API call is made. The handler gets a prepared response
            // with code -1 instead, so the caller always receives a response.
            if (_friendRequestMessage == null)
            {
                Logger.LogError("Trying to accept a friend without a friend request");
                onResponse(APIService.PrepareResponse<Source.Core.WebServices.Responses.Response>(null, -1));
                return;
            }

            APIService.AcceptFriend(_profile.UserID, delegate (RequestFriendResponse r)
            {
                // The request is cleared only on success, so a failed accept leaves
                // IsRequestingToBeFriend true.
                if (r.Success)
                {
                    _friendRequestMessage = null;
                }
                onResponse(r);
            });
        }

        public void RejectFriend(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            if (_friendRequestMessage == null)
            {
                Logger.LogError("Trying to accept a friend without a friend request");
                onResponse(APIService.PrepareResponse<Source.Core.WebServices.Responses.Response>(null, -1));
                return;
            }

            APIService.DenyFriend(_profile.UserID, delegate (RequestFriendResponse r)
            {
                // Unlike accepting, the request message is marked read and cleared whatever the
                // response says.
                RemoteCache?.MarkAsRead(_friendRequestMessage);
                _friendRequestMessage = null;
                onResponse(r);
            });
        }

        public void JoinGame(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            int roomID = 0;
            // Each check runs only if the previous one passed, so later checks never see a null
            // user or presence. If any check fails, an error is logged and roomID stays 0;
            // otherwise the room from the full user's presence is used. The connection is
            // requested in every case.
            if (_user == null)
            {
                Logger.LogError("Null user, join game should only be possible if the full user was retrieved");
            }
            else if (_user.Presence == null)
            {
                Logger.LogError("Null presence, join game should only be possible if presence was retrieved");
            }
            else if (_user.Presence.RoomID == 0)
            {
                Logger.LogError("No, join game should only be possible if user is in a match");
            }
            else
            {
                roomID = _user.Presence.RoomID;
            }

            NeonService.ConnectWithRoomID(roomID, onResponse.Invoke);
        }
        #endregion Public methods

        public void InviteToClan(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            // Takes the user ID from _user rather than _profile, so RequestFullUser must already
            // have delivered a non-null user.
            APIService.InviteClanMember(_user.Profile.UserID, onResponse);
        }

        #region Fleeting event handlers

        private void OnUserUpdated(RemoteUserData user)
        {
            // Only an update for the user already held replaces _user, and _profile is left
            // unchanged. Every update is still forwarded to UserUpdated.
            if (_user != null && _user.Profile.UserID == user.Profile.UserID)
            {
                _user = user;
            }
            UserUpdated?.Invoke(user);
        }

        #endregion Fleeting event handlers
    }
}
