/*
 * Stands in for the profile view model as a Unity component whose stats, flags and IDs are all set
 * as serialized fields in the inspector. Properties return those fields directly, and only the
 * badge, top weapon and top medal lookups go through the injected data service. Every friend
 * action, JoinGame and InviteToClan answers at once through InvokeFakeResponse, whose status code
 * depends on _shouldApiCallsSucceed. RequestFullUser fabricates a remote user with only its
 * presence filled in. The profile, clan and local-profile getters return null.
 */
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using SBM.DependencyInjection;
using UnityEngine;
using Source.Core.WebServices;

namespace Source.Game.UI.Menus.Profile
{
    public sealed class TestProfileViewModel : SBM.SBMBehaviour, IProfileViewModel
    {
        #region Dependencies

#pragma warning disable 649 // Field is never assigned to

        /// <summary>
        /// Used only by GetTopWeapon, GetBadge and GetTopMedal.
        /// </summary>
        [Inject]
        private IDataService DataService { get; set; }

#pragma warning restore 649 // Field is never assigned to

        #endregion Dependencies

        /// <summary>
        /// These IDs are passed unchanged to the data service. Unlike in the live view model, a top
        /// weapon ID of 0 is not replaced.
        /// </summary>
        [SerializeField]
        private int _badgeID;
        [SerializeField]
        private int _topWeaponID;
        [SerializeField]
        private int _topMedalID;
        /// <summary>
        /// Both completion ratios are entered as finished ratios instead of being computed from
        /// unlock counts.
        /// </summary>
        [SerializeField]
        private float _challengeCompletionRatio;
        [SerializeField]
        private float _armoryCompletionRatio;
        [SerializeField]
        private long _totalTime;
        [SerializeField]
        private int _bestMedals;
        [SerializeField]
        private int _bestKillStreak;
        [SerializeField]
        private int _bestKills;
        [SerializeField]
        private int _bestScore;
        [SerializeField]
        private int _totalKills;
        [SerializeField]
        private int _totalAssists;
        [SerializeField]
        private int _totalDeaths;
        [SerializeField]
        private float _averageAccuracy;
        [SerializeField]
        private float _killDeathRound1;
        [SerializeField]
        private float _killDeathRound2;
        [SerializeField]
        private float _killDeathRound3;
        [SerializeField]
        private float _killDeathRound4;
        [SerializeField]
        private float _killDeathRound5;
        [SerializeField]
        private float _averageKdRatio;
        [SerializeField]
        private string _winLossHistory;
        [SerializeField]
        private int _totalTies;
        [SerializeField]
        private int _totalGames;
        [SerializeField]
        private int _totalLosses;
        [SerializeField]
        private int _totalWins;
        [SerializeField]
        private string _valorRanked;
        [SerializeField]
        private int _valor;
        [SerializeField]
        private string _alias;
        /// <summary>
        /// Level, XP and XPRequired are returned exactly as entered rather than derived from level
        /// data. To match the live view model, XP should be the progress within the level and
        /// XPRequired the level's span.
        /// </summary>
        [SerializeField]
        private int _level;
        [SerializeField]
        private int _xp;
        [SerializeField]
        private bool _isSelf;
        /// <summary>
        /// Together with _localClanID and _canClanInviteUsers, this backs IsInAClan, LocalClanID
        /// and CanClanInviteUsers, members the live view model does not have.
        /// </summary>
        [SerializeField]
        private bool _isInClan;
        [SerializeField]
        private bool _isFriend;
        [SerializeField]
        private bool _isRequestingToBeFriend;
        /// <summary>
        /// Read only by RequestFullUser, where it sets the fake presence's room and game mode IDs
        /// to 1 when true and to 0 when false.
        /// </summary>
        [SerializeField]
        private bool _isInGame;
        [SerializeField]
        private bool _isOnline;
        /// <summary>
        /// GetGameMode ignores the ID it is given and returns a new GameMode with only this name
        /// set.
        /// </summary>
        [SerializeField]
        private string _gameModeName;
        [SerializeField]
        private bool _hasSentFriendRequest;
        [SerializeField]
        private bool _hasInvitedToClan;
        [SerializeField]
        private int _localClanID;
        /// <summary>
        /// Selects status code 200 when true and 400 when false in every fake response.
        /// </summary>
        [SerializeField]
        private bool _shouldApiCallsSucceed;
        [SerializeField]
        private bool _canClanInviteUsers;
        [SerializeField]
        [Header("-1 to signify that the player has reached max level")]
        private int _xpRequired;

        /// <summary>
        /// Adding or removing handlers does nothing, so subscribers never receive updates from this
        /// component.
        /// </summary>
        event FullUserReceivedHandler IProfileViewModel.UserUpdated
        {
            add { }
            remove { }
        }

        #region Properties

        public long TotalTime
        {
            get { return _totalTime; }
        }

        public int BestMedals
        {
            get { return _bestMedals; }
        }

        public int BestKillStreak
        {
            get { return _bestKillStreak; }
        }

        public int BestKills
        {
            get { return _bestKills; }
        }

        public int BestScore
        {
            get { return _bestScore; }
        }

        public float ArmoryCompletionRatio => _armoryCompletionRatio;
        public int TotalKills => _totalKills;
        public int TotalAssists => _totalAssists;
        public int TotalDeaths => _totalDeaths;
        public float AverageAccuracy => _averageAccuracy;
        public float KillDeathRound1 => _killDeathRound1;
        public float KillDeathRound2 => _killDeathRound2;
        public float KillDeathRound3 => _killDeathRound3;
        public float KillDeathRound4 => _killDeathRound4;
        public float KillDeathRound5 => _killDeathRound5;
        public float AverageKDRatio => _averageKdRatio;
        public string WinLossHistory => _winLossHistory;
        public int TotalTies => _totalTies;
        public int TotalGames => _totalGames;
        public int TotalLosses => _totalLosses;
        public int TotalWins => _totalWins;
        public string ValorRanked => _valorRanked;
        public int Valor => _valor;
        public string Alias => _alias;
        public int Level => _level;
        public int XP => _xp;
        public int XPRequired => _xpRequired;

        public bool IsSelf
        {
            get { return _isSelf; }
        }

        public bool IsFriend
        {
            get { return _isFriend; }
        }

        public bool IsRequestingToBeFriend
        {
            get { return _isRequestingToBeFriend; }
        }

        public bool IsInAClan { get { return _isInClan; } }
        public bool HasSentFriendRequest { get { return _hasSentFriendRequest; } }
        public bool HasInvitedToClan { get { return _hasInvitedToClan; } }

        public int LocalClanID { get { return _localClanID; } }
        #endregion Properties

        #region Methods

        public float GetChallengeCompletionRatio()
        {
            return _challengeCompletionRatio;
        }

        public Weapon GetTopWeapon()
        {
            return DataService.GetWeapon(_topWeaponID);
        }

        public Badge GetBadge()
        {
            return DataService.GetBadge(_badgeID);
        }

        public Medal GetTopMedal()
        {
            return DataService.GetMedal(_topMedalID);
        }

        public ClanData GetClan()
        {
            return null;
        }

        /// <summary>
        /// Does nothing, because every value shown comes from the serialized fields.
        /// </summary>
        public void SetBasicProfile(int userID){ }

        public void AddFriend(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public void RemoveFriend(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public void AcceptFriend(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public void RejectFriend(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public void JoinGame(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        private void InvokeFakeResponse(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            // APISuccess is always true and Initialize always receives true; only the status code
            // varies with _shouldApiCallsSucceed. The handler runs before the calling action
            // returns, and a null handler is skipped.
            var r = new Source.Core.WebServices.Responses.Response() { APISuccess = true };
            r.Initialize(true, _shouldApiCallsSucceed ? 200 : 400);
            onResponse?.Invoke(r);
        }

        public GameMode GetGameMode(int gameModeID)
        {
            return new GameMode() { Name = _gameModeName };
        }

        public void RequestFullUser(Source.Core.Caches.RemoteCache.RequestFullHandler onFullUserReceived)
        {
            // The handler is called at once and never fails. Its user has only presence data, with
            // RoomID and GameModeID both 1 when _isInGame is set and 0 otherwise.
            onFullUserReceived(new Source.Core.Caches.RemoteUserData()
            {
                Presence = new Source.Core.WebServices.Data.UserPresenceData()
                {
                    RoomID = _isInGame ? 1 : 0,
                    GameModeID = _isInGame ? 1 : 0
                }
            });
        }

        public ProfileData GetProfile()
        {
            return null;
        }

        public void InviteToClan(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public bool CanClanInviteUsers()
        {
            return _canClanInviteUsers;
        }

        public ClanData GetLocalClan()
        {
            return null;
        }

        public ProfileData GetLocalProfile()
        {
            return null;
        }

        public void RequestFullClan(Source.Core.Caches.RemoteCache.RequestFullClanHandler onFullClanReceived)
        {
            // Calls back immediately with null in place of a clan.
            onFullClanReceived(null);
        }

        #endregion Methods
    }
}
