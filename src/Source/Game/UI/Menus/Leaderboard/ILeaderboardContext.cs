/*
 * Leaderboard context: holds the local user ID, the cached LeaderboardContextData and a settable
 * new-season flag; LeaderboardReceivedHandler callbacks register and unregister for updates
 * carrying that same data type.
 */
namespace Source.Game.UI.Menus.Leaderboard
{
    public delegate void LeaderboardReceivedHandler(LeaderboardContextData leaderboardData);

    public interface ILeaderboardContext
    {
        int LocalUserID { get; }
        LeaderboardContextData CachedLeaderboardData { get; }

        bool IsNewSeason { get; set; }

        void RegisterForLeaderboardUpdates(LeaderboardReceivedHandler onSeasonDataReceived);
        void UnRegisterForLeaderboardUpdates(LeaderboardReceivedHandler onSeasonDataReceived);

        void UpdateLeaderboard();
    }
}
