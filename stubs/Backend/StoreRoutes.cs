// Stands in for the game's web backend: its store endpoints (filled in as they are written).
namespace Backend
{
    public static class StoreRoutes
    {
        public static void Register(Routes routes)
        {
        }
    }
}
