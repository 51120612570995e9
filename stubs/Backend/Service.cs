// Stands in for the game's web backend: what its endpoints share: the state, the user tokens it issues and checks,
// new accounts, the user data it sends (with friends, clan and inbox filled in) and the inventory updates it
// answers with (paths into the user data, applied to its own copy as the client applies them).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;

namespace Backend
{
    public sealed class Service
    {
        private readonly string _stateFile;
        private readonly Random _random = new Random();

        public Service(BackendSettings settings, Catalog catalog, BackendState state, string stateFile)
        {
            Settings = settings;
            Catalog = catalog;
            State = state;
            _stateFile = stateFile;
            Pathing = new Pathing(new SBMLog("Backend"));
            Pathing.InitializePathCache(typeof(UserData));
            Push = new Push(this);
        }

        public BackendSettings Settings { get; }

        public Catalog Catalog { get; }

        public BackendState State { get; }

        public Pathing Pathing { get; }

        public Push Push { get; }

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public void Save()
        {
            State.Save(_stateFile);
        }

        public string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        public string NewCode()
        {
            return _random.Next(0, 1000000).ToString("D6");
        }

        /// <summary>
        /// The user that a request's "auth" names, when its token is the one /account/access issued.
        /// </summary>
        public Account Authenticate(JToken auth)
        {
            Account account;
            if (auth == null || auth.Type != JTokenType.Object || !State.Users.TryGetValue((int?)auth["user_id"] ?? 0, out account)
                || account.Token == null || account.Token != (string)auth["user_token"])
            {
                throw new Refusal(401, 401, "Invalid user token");
            }

            return account;
        }

        public Account User(int userID)
        {
            Account account;
            if (!State.Users.TryGetValue(userID, out account))
            {
                throw new Refusal(404, 404, "No user " + userID);
            }

            return account;
        }

        /// <summary>
        /// A new account, shaped as the client's new player: level 1, three loadouts of the starting weapons, the
        /// weapons, avatars, perks and badges the settings give (owned, with their weapon types), the currencies, bounty
        /// slots with a box in the first, and the challenges and directives to work on.
        /// </summary>
        public Account NewAccount()
        {
            NewAccountSettings start = Settings.NewAccount;
            int userID = State.NextUserID++;

            // A weapon named N times is owned N times (the ingredients of a craft)
            var weapons = start.WeaponIDs.GroupBy(id => id).Select(ids => new PlayerWeaponData { ID = ids.Key, Amount = ids.Count() }).ToArray();
            var weaponTypes = new List<PlayerWeaponType>();
            foreach (int weaponID in start.WeaponIDs)
            {
                int typeID = (int)Catalog.Get("weapons", weaponID)["weapon_type_id"];
                if (weaponTypes.All(t => t.ID != typeID))
                {
                    weaponTypes.Add(new PlayerWeaponType { ID = typeID, IsOwned = true, WeaponSelected = weaponID });
                }
            }

            var account = new Account
            {
                UserID = userID,
                Data = new UserData
                {
                    Profile = new ProfileData
                    {
                        UserID = userID, Alias = "Player" + userID, LevelID = 1, Valor = start.Valor, Gold = start.Gold, Paragon = start.Paragon,
                        BadgeID = start.BadgeID, AvatarID = start.AvatarID, PerkID = start.PerkID, NeedNewAlias = true
                    },
                    Loadouts = Enumerable.Range(0, 3).Select(i => new LoadoutData { ID = i, PrimaryID = start.PrimaryID, SecondaryID = start.SecondaryID }).ToArray(),
                    Weapons = weapons,
                    WeaponTypes = weaponTypes.ToArray(),
                    Avatars = start.AvatarIDs.Select(id => new AvatarData { ID = id, IsOwned = true }).ToArray(),
                    Perks = start.PerkIDs.Select(id => new PlayerPerkData { ID = id, IsOwned = true }).ToArray(),
                    Badges = start.BadgeIDs.Select(id => new UserBadgeData { ID = id, IsOwned = true }).ToArray(),
                    Challenges = Copy(start.Challenges),
                    Directives = Copy(start.Directives),
                    Medals = new UserMedalData[0],
                    BountySlots = Enumerable.Range(1, start.BountySlots)
                        .Select(slot => new BountySlot { SlotID = slot, IsFull = slot == 1, PackID = slot == 1 ? start.BountyPackID : 0 }).ToArray(),
                    UnredeemedOrderIDs = new uint[0]
                }
            };

            foreach (AssignedDirectiveData directive in account.Data.Directives)
            {
                directive.IsActive = true;
                directive.IsComplete = directive.ProgressAmount >= DirectiveGoal(directive);
            }

            State.Users[userID] = account;
            return account;
        }

        private static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// The amount a directive asks for at its difficulty (the catalog's amount_1..3), and its reward (reward_1..3).
        /// </summary>
        public int DirectiveGoal(AssignedDirectiveData directive)
        {
            return (int)Catalog.Get("directives", directive.ID)["amount_" + directive.Difficulty];
        }

        public int DirectiveReward(AssignedDirectiveData directive)
        {
            return (int)Catalog.Get("directives", directive.ID)["reward_" + directive.Difficulty];
        }

        /// <summary>
        /// The user's data as the client reads it: a copy of the stored data with the friends, the clan with its
        /// members, the friends' clans and the inbox filled in from the state.
        /// </summary>
        public UserData Sent(Account account)
        {
            var data = Copy(account.Data);
            var friends = account.Friends.Where(State.Users.ContainsKey).Select(id => State.Users[id]).ToList();

            data.Friends = friends.Select(f => f.Data.Profile).ToArray();
            data.FriendPresences = friends.Select(f => Push.Presence(f.UserID)).Where(p => p != null).ToArray();
            data.FriendClans = friends.Where(f => State.Clans.ContainsKey(f.Data.Profile.ClanID))
                .Select(f => State.Clans[f.Data.Profile.ClanID].Clan).Distinct().ToArray();
            data.ClanData = State.Clans.TryGetValue(account.Data.Profile.ClanID, out ClanRecord clan) ? WithMembers(clan) : null;
            data.ClanMemberPresences = (data.ClanData?.Members ?? new ProfileData[0]).Select(m => Push.Presence(m.UserID)).Where(p => p != null).ToArray();
            data.Inbox = account.Inbox.ToArray();
            return data;
        }

        public ProfileData[] Members(ClanRecord clan)
        {
            return State.Users.Values.Where(u => u.Data.Profile.ClanID == clan.Clan.ClanID).Select(u => u.Data.Profile).ToArray();
        }

        public ClanWithMembersData WithMembers(ClanRecord clan)
        {
            ProfileData[] members = Members(clan);
            clan.Clan.MemberAmount = members.Length;
            clan.Clan.Valor = members.Sum(m => m.Valor);
            return new ClanWithMembersData { Clan = clan.Clan, Members = members };
        }

        /// <summary>
        /// Puts a message into the user's inbox, about another user (and a clan) with that one's presence (the room of a
        /// game invite), and sends it on the user's channel.
        /// </summary>
        public void Message(Account to, string type, Account about, ClanRecord clan = null, UserPresenceData presence = null)
        {
            to.Inbox.Add(new InboxData
            {
                ID = (State.NextMessageID++).ToString(),
                Type = type,
                Created = Now,
                Profile = about.Data.Profile,
                Clan = clan?.Clan,
                Members = clan != null ? Members(clan) : null,
                Presence = presence ?? Push.Presence(about.UserID)
            });
            Console.WriteLine("  inbox of user {0}: {1} from user {2}", to.UserID, type, about.UserID);
            Push.Send(to.UserID, type, to.Inbox[to.Inbox.Count - 1]);
        }

        /// <summary>
        /// Drops the user's messages of those types about another user.
        /// </summary>
        public void Unmessage(Account from, int aboutUserID, params string[] types)
        {
            from.Inbox.RemoveAll(m => m.Profile != null && m.Profile.UserID == aboutUserID && types.Contains(m.Type));
        }

        public Updates Updates(Account account)
        {
            return new Updates(this, account);
        }
    }

    /// <summary>
    /// Inventory updates: each one is applied to the stored user data and listed for the answer.
    /// </summary>
    public sealed class Updates
    {
        private readonly Service _service;
        private readonly Account _account;
        private readonly List<InventoryUpdate> _list = new List<InventoryUpdate>();

        public Updates(Service service, Account account)
        {
            _service = service;
            _account = account;
        }

        public Updates Set(string path, object amount)
        {
            _service.Pathing.SetValue(_account.Data, path, amount);
            _list.Add(new InventoryUpdate { Path = path, Amount = amount });
            return this;
        }

        public Updates Gold(int change)
        {
            return Set("profile.gold", _account.Data.Profile.Gold + change);
        }

        public Updates Paragon(int change)
        {
            return Set("profile.paragon", _account.Data.Profile.Paragon + change);
        }

        /// <summary>
        /// A weapon mod, perk or flight suit first owned: one more of the profile's armory unlocks (its armory completion).
        /// </summary>
        public Updates ArmoryUnlock()
        {
            return Set("profile.total_armory_unlocks", _account.Data.Profile.TotalArmoryUnlocks + 1);
        }

        /// <summary>
        /// XP to a weapon type, with the level of the catalog's weapon_goals (xp_required) that its XP reaches.
        /// </summary>
        public Updates WeaponXP(int typeID, int xp)
        {
            int total = (_account.Data.WeaponTypes.FirstOrDefault(t => t.ID == typeID)?.XP ?? 0) + xp;
            JObject goals = (JObject)_service.Catalog.Get("weapon_types", typeID)["weapon_goals"];
            return Set("weapon_types(" + typeID + ").xp", total)
                .Set("weapon_types(" + typeID + ").level_id", goals.Properties().Where(g => (int)g.Value["xp_required"] <= total).Max(g => int.Parse(g.Name)));
        }

        public InventoryUpdate[] ToArray()
        {
            return _list.ToArray();
        }
    }
}
