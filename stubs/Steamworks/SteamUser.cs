// Stand-in for Steamworks.NET's Steamworks.SteamUser and Steamworks.SteamFriends: with no Steam client
// running, nobody is logged on and there is no friends list.
namespace Steamworks
{
    public static class SteamUser
    {
        public static bool BLoggedOn()
        {
            return false;
        }

        public static CSteamID GetSteamID()
        {
            return CSteamID.Nil;
        }
    }

    public static class SteamFriends
    {
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        // No friend has an index here, so every index answers the nil id, as Steam does for one out of range.
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return CSteamID.Nil;
        }
    }
}
