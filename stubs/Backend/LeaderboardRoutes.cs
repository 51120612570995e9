// Stands in for the game's web backend: its leaderboard endpoints (filled in as they are written).
namespace Backend
{
    public static class LeaderboardRoutes
    {
        public static void Register(Routes routes)
        {
        }

        public static void EndSeasons(Service backend)
        {
        }
    }
}
