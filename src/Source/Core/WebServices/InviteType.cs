/*
 * Defines string constants naming the kinds of presence, membership, request and invite events,
 * each as a lowercase hyphenated key. The constants are plain strings, so any code comparing
 * against them must match case and spelling exactly.
 */
namespace Source.Core.WebServices {
    /// <summary>
    /// Abstract so it is not instantiated directly; it only groups constants, which are
    /// compile-time values copied into each caller.
    /// </summary>
    public abstract class InviteType {
        public const string FriendOnline = "friend-online";
        public const string FriendOffline = "friend-offline";
        public const string SelfOnline = "self-online";

        public const string FriendRemoved = "friend-removed";

        public const string MemberLeft = "member-left";
        public const string MemberOnline = "member-online";
        public const string MemberOffline = "member-offline";
        public const string MemberJoined = "member-joined";
        public const string MemberKicked = "member-kicked";

        /// <summary>
        /// Request and invite keys share a sent, received, accepted suffix pattern, except game
        /// invites, which end with expired instead of accepted.
        /// </summary>
        public const string FriendRequestSent = "friend-request-sent";
        public const string FriendRequestReceived = "friend-request-received";
        public const string FriendRequestAccepted = "friend-request-accepted";

        public const string MemberRequestSent = "member-request-sent";
        public const string MemberRequestReceived = "member-request-received";
        public const string MemberRequestAccepted = "member-request-accepted";

        public const string ClanInviteSent = "clan-invite-sent";
        public const string ClanInviteReceived = "clan-invite-received";
        public const string ClanInviteAccepted = "clan-invite-accepted";

        public const string GameInviteSent = "game-invite-sent";
        public const string GameInviteReceived = "game-invite-received";
        public const string GameInviteExpired = "game-invite-expired";
    }
}
