// Stands in for the game's web backend: its friend endpoints (filled in as they are written).
namespace Backend
{
    public static class FriendRoutes
    {
        public static void Register(Routes routes)
        {
        }
    }
}
