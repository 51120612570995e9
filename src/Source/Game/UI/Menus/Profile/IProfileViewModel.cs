/*
 * Profile view model contract: read-only career stats, friend and clan flags, lookups for top
 * weapon, badge, medal, mode, clan and profile, and callback-based actions; UserUpdated separately
 * delivers RemoteUserData through FullUserReceivedHandler.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.Caches;

namespace Source.Game.UI.Menus.Profile
{
    public delegate void FullUserReceivedHandler(RemoteUserData data);

    /// <summary>
    /// Declared with no access modifier, so the interface is internal to its assembly.
    /// </summary>
    interface IProfileViewModel
    {
        event FullUserReceivedHandler UserUpdated;

        //public properties
        long TotalTime { get; }
        int BestMedals { get; }
        int BestKillStreak { get; }
        int BestKills { get; }
        int BestScore { get; }
        float ArmoryCompletionRatio { get; }
        int TotalKills { get; }
        int TotalAssists { get; }
        int TotalDeaths { get; }
        float AverageAccuracy { get; }
        /// <summary>
        /// Five per-round kill-to-death values, Round1 through Round5, each a float.
        /// </summary>
        float KillDeathRound1 { get; }
        float KillDeathRound2 { get; }
        float KillDeathRound3 { get; }
        float KillDeathRound4 { get; }
        float KillDeathRound5 { get; }
        float AverageKDRatio { get; }
        /// <summary>
        /// Win and loss history comes as one string, apart from the integer tallies.
        /// </summary>
        string WinLossHistory { get; }
        int TotalTies { get; }
        int TotalGames { get; }
        int TotalLosses { get; }
        int TotalWins { get; }
        string ValorRanked { get; }
        int Valor { get; }
        string Alias { get; }
        int Level { get; }
        int XP { get; }
        bool IsSelf { get; }
        bool IsFriend { get; }
        bool IsRequestingToBeFriend { get; }
        bool HasSentFriendRequest { get; }
        bool HasInvitedToClan { get; }
        int XPRequired { get; }

        //public methods
        float GetChallengeCompletionRatio();
        Weapon GetTopWeapon();
        Badge GetBadge();
        Medal GetTopMedal();
        GameMode GetGameMode(int gameModeID);
        /// <summary>
        /// GetClan and GetProfile each pair with a Local variant returning the same type.
        /// </summary>
        ClanData GetClan();
        ClanData GetLocalClan();
        ProfileData GetProfile();
        ProfileData GetLocalProfile();

        //server requests
        void SetBasicProfile(int userID);

        /// <summary>
        /// Full user and full clan requests take RemoteCache handler types rather than
        /// ResponseHandler.
        /// </summary>
        void RequestFullUser(RemoteCache.RequestFullHandler onFullUserReceived);
        void RequestFullClan(RemoteCache.RequestFullClanHandler onFullClanReceived);

        /// <summary>
        /// These actions take only a ResponseHandler&lt;Response&gt;; no user ID is passed, unlike
        /// SetBasicProfile(int userID).
        /// </summary>
        void AddFriend(ResponseHandler<Response> onResponse);
        void RemoveFriend(ResponseHandler<Response> onResponse);
        void AcceptFriend(ResponseHandler<Response> onResponse);
        void RejectFriend(ResponseHandler<Response> onResponse);
        void JoinGame(ResponseHandler<Response> onResponse);

        void InviteToClan(ResponseHandler<Response> onResponse);
    }
}
