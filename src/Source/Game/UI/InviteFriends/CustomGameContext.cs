/*
 * Shared holder for the user IDs picked for a custom-game invite and for whether those invites
 * were sent.
 */
namespace Source.Game.UI.InviteFriends
{
    public sealed class CustomGameContext
    {
        public int[] FriendsToInvite { get; set; }
        public bool Invited { get; set; }
    }
}
