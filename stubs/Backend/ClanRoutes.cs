// Stands in for the game's web backend: the clan endpoints (/clan/*). Requests to join and invites reach the other
// user's inbox (the member-request-* and clan-invite-* messages of InviteType); a member's clan is the profile's clan_id.
using System;
using System.Linq;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Clan;

namespace Backend
{
    public static class ClanRoutes
    {
        public static void Register(Routes routes)
        {
            routes.User("/clan/create", Create);
            routes.User("/clan/edit", Edit);
            routes.User("/clan/edit-name", call =>
            {
                ClanRecord clan = Owned(call, (int)call.Data["clan_id"]);
                clan.Clan.Name = FreeName(call, (string)call.Data["name"]);
                return new EditClanNameResponse { InventoryUpdates = new Source.Core.WebServices.Payloads.Server.InventoryUpdate[0] };
            });
            routes.User("/clan/search", call =>
            {
                string query = ((string)call.Data["name"] ?? string.Empty).Trim();
                return Clans(call, c => c.Clan.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
            });
            routes.User("/clan/get-suggested", call => Clans(call, c => c.Clan.ClanID != call.User.Data.Profile.ClanID
                && c.Clan.ClanType != ClanType.Closed && c.Clan.MinValor <= call.User.Data.Profile.Valor));
            routes.User("/clan/{0}/data", call =>
            {
                ClanWithMembersData clan = call.Backend.WithMembers(Clan(call, call.Arg(0)));
                return new GetClanDataResponse { Data = new GetClanData { Clan = clan.Clan, Members = clan.Members } };
            });
            routes.User("/clan/{0}/join", Join);
            routes.User("/clan/leave", call =>
            {
                Leave(call, call.User);
                return new Response();
            });
            routes.User("/clan/{0}/accept-invite", AcceptInvite);
            routes.User("/clan/{0}/deny-invite", call =>
            {
                ClanRecord clan = Clan(call, call.Arg(0));
                clan.Invites.Remove(call.User.UserID);
                call.User.Inbox.RemoveAll(m => m.Type == InviteType.ClanInviteReceived && m.Clan != null && m.Clan.ClanID == clan.Clan.ClanID);
                return new Response();
            });
            routes.User("/clan/members/{0}/accept", AcceptMember);
            routes.User("/clan/members/{0}/deny", call =>
            {
                ClanRecord clan = Owned(call, call.User.Data.Profile.ClanID);
                int userID = call.Arg(0);
                clan.Requests.Remove(userID);
                call.Backend.Unmessage(call.User, userID, InviteType.MemberRequestReceived);
                call.Backend.Unmessage(call.Backend.User(userID), call.User.UserID, InviteType.MemberRequestSent);
                return new Response();
            });
            routes.User("/clan/members/{0}/remove", call =>
            {
                ClanRecord clan = Owned(call, call.User.Data.Profile.ClanID);
                Account member = call.Backend.User(call.Arg(0));
                if (member.Data.Profile.ClanID != clan.Clan.ClanID || member == call.User)
                {
                    throw new Refusal(200, 409, "Not a member who can be removed");
                }

                member.Data.Profile.ClanID = 0;
                Tell(call, clan, InviteType.MemberKicked, member);
                call.Backend.Push.Send(member.UserID, InviteType.MemberKicked, new FriendRemovedData { UserID = member.UserID });
                return new Response();
            });
            routes.User("/clan/members/{0}/invite", Invite);
        }

        private static ClanRecord Clan(Call call, int clanID)
        {
            ClanRecord clan;
            if (!call.State.Clans.TryGetValue(clanID, out clan))
            {
                throw new Refusal(200, 404, "No clan " + clanID);
            }

            return clan;
        }

        /// <summary>
        /// The clan, when the caller owns it.
        /// </summary>
        private static ClanRecord Owned(Call call, int clanID)
        {
            ClanRecord clan = Clan(call, clanID);
            if (clan.Clan.OwnerID != call.User.UserID)
            {
                throw new Refusal(200, 403, "Only the clan's owner can do that");
            }

            return clan;
        }

        private static string FreeName(Call call, string name)
        {
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0 || call.State.Clans.Values.Any(c => string.Equals(c.Clan.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Refusal(200, 409, "That clan name is empty or taken");
            }

            return name;
        }

        private static SearchClanResponse Clans(Call call, Func<ClanRecord, bool> which)
        {
            return new SearchClanResponse
            {
                Data = new SearchClanData { Clans = call.State.Clans.Values.Where(which).Select(c => call.Backend.WithMembers(c).Clan).ToArray() }
            };
        }

        private static object Create(Call call)
        {
            if (call.User.Data.Profile.ClanID != 0)
            {
                throw new Refusal(200, 409, "The player is in a clan already");
            }

            var clan = call.Data.ToObject<ClanData>();
            clan.Name = FreeName(call, clan.Name);
            clan.ClanID = call.State.NextClanID++;
            clan.Code = "C" + clan.ClanID;
            clan.OwnerID = call.User.UserID;
            clan.DateCreated = Service.Now;
            var record = new ClanRecord { Clan = clan };
            call.State.Clans[clan.ClanID] = record;
            call.User.Data.Profile.ClanID = clan.ClanID;
            Console.WriteLine("  clan {0} \"{1}\" of user {2}", clan.ClanID, clan.Name, call.User.UserID);
            return new CreateClanResponse
            {
                Data = new CreateClanData { ClanData = call.Backend.WithMembers(record) },
                InventoryUpdates = new Source.Core.WebServices.Payloads.Server.InventoryUpdate[0]
            };
        }

        private static object Edit(Call call)
        {
            ClanRecord record = Owned(call, (int)call.Data["clan_id"]);
            var edit = call.Data.ToObject<ClanData>();
            record.Clan.Motto = edit.Motto;
            record.Clan.MinValor = edit.MinValor;
            record.Clan.LocationID = edit.LocationID;
            record.Clan.ClanType = edit.ClanType;
            record.Clan.TagSymbol = edit.TagSymbol;
            record.Clan.TagColor1 = edit.TagColor1;
            record.Clan.TagColor2 = edit.TagColor2;
            return new EditClanResponse { Data = new EditClanData { ClanData = call.Backend.WithMembers(record) } };
        }

        private static void Enter(Call call, ClanRecord clan, Account member)
        {
            if (member.Data.Profile.ClanID != 0)
            {
                throw new Refusal(200, 409, "The player is in a clan already");
            }

            clan.Requests.Remove(member.UserID);
            clan.Invites.Remove(member.UserID);
            member.Data.Profile.ClanID = clan.Clan.ClanID;
            Console.WriteLine("  user {0} joins clan {1}", member.UserID, clan.Clan.ClanID);
            foreach (Account other in call.State.Users.Values.Where(u => u.Data.Profile.ClanID == clan.Clan.ClanID && u != member))
            {
                call.Backend.Message(other, InviteType.MemberJoined, member, clan);
            }
        }

        /// <summary>
        /// Sends the clan's members that a member left or was kicked.
        /// </summary>
        private static void Tell(Call call, ClanRecord clan, string type, Account member)
        {
            foreach (ProfileData other in call.Backend.Members(clan))
            {
                call.Backend.Push.Send(other.UserID, type, new FriendRemovedData { UserID = member.UserID });
            }
        }

        /// <summary>
        /// An open clan takes the player in; otherwise (unless closed) the owner gets the request in the inbox.
        /// </summary>
        private static object Join(Call call)
        {
            ClanRecord clan = Clan(call, call.Arg(0));
            if (clan.Clan.ClanType == ClanType.Closed || call.User.Data.Profile.Valor < clan.Clan.MinValor)
            {
                throw new Refusal(200, 403, "The clan takes no requests from this player");
            }

            Account owner = call.Backend.User(clan.Clan.OwnerID);
            if (clan.Clan.ClanType == ClanType.Open)
            {
                Enter(call, clan, call.User);
                call.Backend.Message(call.User, InviteType.MemberJoined, call.User, clan);
                return new Response();
            }

            if (!clan.Requests.Contains(call.User.UserID))
            {
                clan.Requests.Add(call.User.UserID);
                call.Backend.Message(owner, InviteType.MemberRequestReceived, call.User, clan);
                call.Backend.Message(call.User, InviteType.MemberRequestSent, owner, clan);
            }

            return new Response();
        }

        private static object AcceptMember(Call call)
        {
            ClanRecord clan = Owned(call, call.User.Data.Profile.ClanID);
            Account member = call.Backend.User(call.Arg(0));
            if (!clan.Requests.Contains(member.UserID))
            {
                throw new Refusal(200, 404, "No request to join from user " + member.UserID);
            }

            Enter(call, clan, member);
            call.Backend.Unmessage(call.User, member.UserID, InviteType.MemberRequestReceived);
            call.Backend.Unmessage(member, call.User.UserID, InviteType.MemberRequestSent);
            call.Backend.Message(member, InviteType.MemberRequestAccepted, call.User, clan);
            call.Backend.Message(member, InviteType.MemberJoined, member, clan);
            return new Response();
        }

        private static object Invite(Call call)
        {
            ClanRecord clan = Clan(call, call.User.Data.Profile.ClanID);
            if (!clan.Clan.CanInviteUsers(call.User.UserID))
            {
                throw new Refusal(200, 403, "Only the clan's owner can invite");
            }

            Account invited = call.Backend.User(call.Arg(0));
            if (!clan.Invites.Contains(invited.UserID))
            {
                clan.Invites.Add(invited.UserID);
                call.Backend.Message(invited, InviteType.ClanInviteReceived, call.User, clan);
                call.Backend.Message(call.User, InviteType.ClanInviteSent, invited, clan);
            }

            return new Response();
        }

        private static object AcceptInvite(Call call)
        {
            ClanRecord clan = Clan(call, call.Arg(0));
            if (!clan.Invites.Contains(call.User.UserID))
            {
                throw new Refusal(200, 404, "No invite from clan " + clan.Clan.ClanID);
            }

            Enter(call, clan, call.User);
            call.User.Inbox.RemoveAll(m => m.Type == InviteType.ClanInviteReceived && m.Clan != null && m.Clan.ClanID == clan.Clan.ClanID);
            foreach (Account member in call.State.Users.Values.Where(u => u.Data.Profile.ClanID == clan.Clan.ClanID && u != call.User))
            {
                call.Backend.Unmessage(member, call.User.UserID, InviteType.ClanInviteSent);
                if (member.UserID == clan.Clan.OwnerID)
                {
                    call.Backend.Message(member, InviteType.ClanInviteAccepted, call.User, clan);
                }
            }

            call.Backend.Message(call.User, InviteType.MemberJoined, call.User, clan);
            return new Response();
        }

        /// <summary>
        /// The player leaves; an owner hands the clan to the next member, and the last one out closes it.
        /// </summary>
        private static void Leave(Call call, Account member)
        {
            ClanRecord clan = Clan(call, member.Data.Profile.ClanID);
            member.Data.Profile.ClanID = 0;
            ProfileData[] left = call.Backend.Members(clan);
            Tell(call, clan, InviteType.MemberLeft, member);
            call.Backend.Push.Send(member.UserID, InviteType.MemberLeft, new FriendRemovedData { UserID = member.UserID });
            if (left.Length == 0)
            {
                call.State.Clans.Remove(clan.Clan.ClanID);
            }
            else if (clan.Clan.OwnerID == member.UserID)
            {
                clan.Clan.OwnerID = left[0].UserID;
            }
        }
    }
}
