// Stand-in for Steamworks.NET's Steamworks.SteamAPI: the Steam client isn't running on this machine,
// so the API can't be initialised and the game takes its non-Steam path.
namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool IsSteamRunning()
        {
            return false;
        }

        // Only a running Steam client could relaunch the game through Steam; there is none.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        // Initialisation needs the Steam client; it reports failure.
        public static bool Init()
        {
            return false;
        }

        /// <summary>
        /// Empty: nothing is dispatched, whereas Steamworks.NET runs pending callbacks.
        /// </summary>
        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
        }
    }
}
