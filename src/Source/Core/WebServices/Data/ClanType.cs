/*
 * Clan privacy levels: Closed blocks join requests, and only Open lets non-owners invite.
 */
namespace Source.Core.WebServices.Data
{
    public enum ClanType
    {
        /// <summary>
        /// Zero default, shown by GetName as "Unknown".
        /// </summary>
        Invalid = 0,
        Open = 1,
        InviteOnly = 2,
        Closed = 3
    }
}
