/*
 * Signal carrying the user ID of a friend who has just been invited; it is fired once per ID and
 * used to mark list rows.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.InviteFriends
{
    public sealed class FriendInvitedSignal : Signal<int>
    {
    }
}
