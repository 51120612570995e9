// Stands in for the game's web backend: its progress endpoints (filled in as they are written).
namespace Backend
{
    public static class ProgressRoutes
    {
        public static void Register(Routes routes)
        {
        }
    }
}
