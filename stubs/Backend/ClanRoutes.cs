// Stands in for the game's web backend: its clan endpoints (filled in as they are written).
namespace Backend
{
    public static class ClanRoutes
    {
        public static void Register(Routes routes)
        {
        }
    }
}
