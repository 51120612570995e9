// Stands in for the game's web backend: the friend endpoints (/friend/*). Requests, answers and game invites reach
// the other user's inbox (the friend-request-* and game-invite-* messages of InviteType) and both friends lists.
using System.Linq;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;

namespace Backend
{
    public static class FriendRoutes
    {
        public static void Register(Routes routes)
        {
            routes.User("/friend/{0}/add", Add);
            routes.User("/friend/{0}/request/accept", call =>
            {
                Account other = Other(call);
                if (!Requested(other, call.User))
                {
                    throw new Refusal(200, 404, "No friend request from user " + other.UserID);
                }

                return Befriend(call, other);
            });
            routes.User("/friend/{0}/request/deny", call =>
            {
                Account other = Other(call);
                ForgetRequests(call, call.User, other);
                return Answer(other);
            });
            routes.User("/friend/{0}/remove", call =>
            {
                Account other = Other(call);
                call.User.Friends.Remove(other.UserID);
                other.Friends.Remove(call.User.UserID);
                call.Backend.Push.Send(other.UserID, InviteType.FriendRemoved, new FriendRemovedData { UserID = call.User.UserID });
                call.Backend.Push.Send(call.User.UserID, InviteType.FriendRemoved, new FriendRemovedData { UserID = other.UserID });
                return Answer(other);
            });
            routes.User("/friend/game/invite", GameInvite);
            routes.User("/friend/upload", call => new RequestFriendResponse { Data = new RequestFriendData() });
        }

        private static Account Other(Call call)
        {
            Account other = call.Backend.User(call.Arg(0));
            if (other == call.User)
            {
                throw new Refusal(200, 409, "That is the player");
            }

            return other;
        }

        private static RequestFriendResponse Answer(Account other)
        {
            return new RequestFriendResponse { Data = new RequestFriendData { FriendID = other.UserID } };
        }

        /// <summary>
        /// True when the request from one to the other is still open (the receiver's inbox holds it).
        /// </summary>
        private static bool Requested(Account from, Account to)
        {
            return to.Inbox.Any(m => m.Type == InviteType.FriendRequestReceived && m.Profile != null && m.Profile.UserID == from.UserID);
        }

        private static void ForgetRequests(Call call, Account a, Account b)
        {
            call.Backend.Unmessage(a, b.UserID, InviteType.FriendRequestReceived, InviteType.FriendRequestSent);
            call.Backend.Unmessage(b, a.UserID, InviteType.FriendRequestReceived, InviteType.FriendRequestSent);
        }

        /// <summary>
        /// A request to a player who asked first is an answer to that one.
        /// </summary>
        private static object Add(Call call)
        {
            Account other = Other(call);
            if (call.User.Friends.Contains(other.UserID))
            {
                throw new Refusal(200, 409, "Friends already");
            }

            if (Requested(other, call.User))
            {
                return Befriend(call, other);
            }

            if (!Requested(call.User, other))
            {
                call.Backend.Message(other, InviteType.FriendRequestReceived, call.User);
                call.Backend.Message(call.User, InviteType.FriendRequestSent, other);
            }

            return Answer(other);
        }

        private static object Befriend(Call call, Account other)
        {
            ForgetRequests(call, call.User, other);
            call.User.Friends.Add(other.UserID);
            other.Friends.Add(call.User.UserID);
            call.Backend.Message(other, InviteType.FriendRequestAccepted, call.User);
            call.Backend.Message(call.User, InviteType.FriendRequestAccepted, other);
            return Answer(other);
        }

        private static object GameInvite(Call call)
        {
            int roomID = (int?)call.Data["room_id"] ?? 0;
            call.State.Rooms.TryGetValue(roomID, out RoomRecord room);
            foreach (int friendID in call.Data["friend_ids"]?.ToObject<int[]>() ?? new int[0])
            {
                Account friend = call.Backend.User(friendID);
                call.Backend.Message(friend, InviteType.GameInviteReceived, call.User, null, new UserPresenceData
                {
                    UserID = call.User.UserID, RoomID = roomID, GameModeID = room?.GameModeID ?? 0, IsCustom = room?.IsCustom ?? false, IsPrivate = room?.IsPrivate ?? false
                });
                call.Backend.Message(call.User, InviteType.GameInviteSent, friend);
            }

            return new Response();
        }
    }
}
