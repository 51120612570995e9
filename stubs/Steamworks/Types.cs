// Stand-in for Steamworks.NET's Steamworks.CSteamID, AppId_t and EFriendFlags: the ids and flags the game passes.
namespace Steamworks
{
    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public static explicit operator AppId_t(uint value)
        {
            return new AppId_t { m_AppId = value };
        }
    }

    public enum EFriendFlags
    {
        k_EFriendFlagAll = 0xFFFF
    }
}
