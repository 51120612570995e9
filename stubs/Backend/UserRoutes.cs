// Stands in for the game's web backend: the user data endpoints (/user/initialize, /user/{id}/data, /user/search,
// /user/edit/*, /user/weapons/{id}/craft|recycle). The edits change the stored user and stay.
using System.Linq;
using Newtonsoft.Json.Linq;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;
using AvatarResponseData = Source.Core.WebServices.Responses.User.AvatarData;

namespace Backend
{
    public static class UserRoutes
    {
        public static void Register(Routes routes)
        {
            routes.User("/user/initialize", call =>
            {
                LeaderboardRoutes.EndSeasons(call.Backend);
                return new GetUserDataResponse { Data = call.Backend.Sent(call.User) };
            });
            routes.User("/user/{0}/data", call => new UserDataResponse { Data = new UserDataContainer { Profile = call.Backend.User(call.Arg(0)).Data.Profile } });
            routes.User("/user/search", Search);
            routes.User("/user/edit/loadout", EditLoadout);
            routes.User("/user/edit/perk", call =>
            {
                int perkID = (int)call.Data["perk_id"];
                Owned(call.User.Data.Perks.Any(p => p.ID == perkID && p.IsOwned), "perk", perkID);
                call.User.Data.Profile.PerkID = perkID;
                return new EditPerkResponse { Data = new PerkData { PerkID = perkID, PerkVariant = (int?)call.Data["perk_variant"] ?? 0 } };
            });
            routes.User("/user/edit/avatar", call =>
            {
                int avatarID = (int)call.Data["avatar_id"];
                Owned(call.User.Data.Avatars.Any(a => a.ID == avatarID && a.IsOwned), "flight suit", avatarID);
                call.User.Data.Profile.AvatarID = avatarID;
                return new EditAvatarResponse { Data = new AvatarResponseData { AvatarID = avatarID } };
            });
            routes.User("/user/edit/badge", call =>
            {
                int badgeID = (int)call.Data["badge_id"];
                Owned(call.User.Data.Badges.Any(b => b.ID == badgeID && b.IsOwned), "badge", badgeID);
                call.User.Data.Profile.BadgeID = badgeID;
                return new EditBadgeResponse { BadgeData = new BadgeData { BadgeID = badgeID } };
            });
            routes.User("/user/edit/alias", call =>
            {
                string alias = ((string)call.Data["alias"] ?? string.Empty).Trim();
                if (alias.Length == 0 || call.State.Users.Values.Any(u => u != call.User && string.Equals(u.Data.Profile.Alias, alias, System.StringComparison.OrdinalIgnoreCase)))
                {
                    throw new Refusal(200, 409, "That alias is empty or taken");
                }

                call.User.Data.Profile.Alias = alias;
                call.User.Data.Profile.NeedNewAlias = false;
                return new UserEditAliasResponse { Data = new EditAliasResponse { Success = true, Alias = alias } };
            });
            routes.User("/user/weapons/{0}/craft", Craft);
            routes.User("/user/weapons/{0}/recycle", Recycle);
            routes.User("/user/register-notification-token", call => new Response());
        }

        private static void Owned(bool owned, string what, int id)
        {
            if (!owned)
            {
                throw new Refusal(200, 403, "The player doesn't own the " + what + " " + id);
            }
        }

        private static object Search(Call call)
        {
            string alias = ((string)call.Data["alias"] ?? string.Empty).Trim();
            Account found = call.State.Users.Values.FirstOrDefault(u => string.Equals(u.Data.Profile.Alias, alias, System.StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                // No player is called so: a search that found no user
                return new SearchUserResponse { Data = new Source.Core.WebServices.Responses.User.SearchUserData() };
            }

            ClanRecord clan;
            call.State.Clans.TryGetValue(found.Data.Profile.ClanID, out clan);
            return new SearchUserResponse { Data = new Source.Core.WebServices.Responses.User.SearchUserData { User = found.Data.Profile, Clan = clan?.Clan } };
        }

        private static object EditLoadout(Call call)
        {
            JToken data = call.Data;
            int id = (int)data["id"];
            int primaryID = (int)data["primary_id"];
            int secondaryID = (int)data["secondary_id"];
            LoadoutData loadout = call.User.Data.Loadouts.FirstOrDefault(l => l.ID == id) ?? throw new Refusal(200, 404, "No loadout " + id);
            // A slot sent as 0 stays as it is
            foreach (int weaponID in new[] { primaryID, secondaryID }.Where(id => id != 0))
            {
                Owned(call.User.Data.Weapons.Any(w => w.ID == weaponID && w.Amount > 0), "weapon", weaponID);
            }

            loadout.PrimaryID = primaryID != 0 ? primaryID : loadout.PrimaryID;
            loadout.SecondaryID = secondaryID != 0 ? secondaryID : loadout.SecondaryID;
            return new EditLoadoutResponse { Data = new LoadoutReponse { LoadoutID = id, PrimaryID = loadout.PrimaryID, SecondaryID = loadout.SecondaryID } };
        }

        private static int Amount(Account user, int weaponID)
        {
            return user.Data.Weapons.FirstOrDefault(w => w.ID == weaponID)?.Amount ?? 0;
        }

        /// <summary>
        /// Pays the currencies of a recipe or recycle cost ({"type":"Gold","amount":N}), refused when the player has too little.
        /// </summary>
        private static void Pay(Updates updates, Account user, JToken currencies)
        {
            int gold = 0, paragon = 0;
            foreach (JToken currency in currencies ?? new JArray())
            {
                if ((string)currency["type"] == "Gold") gold += (int)currency["amount"];
                if ((string)currency["type"] == "Paragon") paragon += (int)currency["amount"];
            }

            if (user.Data.Profile.Gold < gold || user.Data.Profile.Paragon < paragon)
            {
                throw new Refusal(200, 402, "Not enough currency");
            }

            if (gold != 0) updates.Gold(-gold);
            if (paragon != 0) updates.Paragon(-paragon);
        }

        /// <summary>
        /// Crafts one of the weapon from the ingredients and currencies of its recipe; a weapon first owned is one more
        /// armory unlock.
        /// </summary>
        private static object Craft(Call call)
        {
            int weaponID = call.Arg(0);
            JObject weapon = call.Backend.Catalog.Get("weapons", weaponID);
            JObject recipe = call.Backend.Catalog.Find("weapon_recipes", weaponID) ?? throw new Refusal(200, 404, "The weapon " + weaponID + " can't be crafted");
            Updates updates = call.Backend.Updates(call.User);

            foreach (JToken ingredient in recipe["recipe"]["weapons"])
            {
                if (Amount(call.User, (int)ingredient["id"]) < (int)ingredient["amount"])
                {
                    throw new Refusal(200, 402, "Not enough of the weapon " + ingredient["id"]);
                }
            }

            Pay(updates, call.User, recipe["recipe"]["currencies"]);
            foreach (JToken ingredient in recipe["recipe"]["weapons"])
            {
                int id = (int)ingredient["id"];
                updates.Set("weapons(" + id + ").amount", Amount(call.User, id) - (int)ingredient["amount"]);
            }

            if (call.User.Data.Weapons.All(w => w.ID != weaponID))
            {
                updates.ArmoryUnlock();
            }

            updates.Set("weapons(" + weaponID + ").amount", Amount(call.User, weaponID) + 1);
            int typeID = (int)weapon["weapon_type_id"];
            if (!call.User.Data.WeaponTypes.Any(t => t.ID == typeID && t.IsOwned))
            {
                updates.Set("weapon_types(" + typeID + ").is_owned", true);
            }

            return new WeaponCraftedResponse { Data = new InventoryUpdateData { InventoryUpdates = updates.ToArray() } };
        }

        /// <summary>
        /// Recycles one of the weapon: its recycle cost is paid and its reward goes to the weapon type's XP (and level).
        /// </summary>
        private static object Recycle(Call call)
        {
            int weaponID = call.Arg(0);
            JObject weapon = call.Backend.Catalog.Get("weapons", weaponID);
            JObject recipe = call.Backend.Catalog.Find("weapon_recipes", weaponID) ?? throw new Refusal(200, 404, "The weapon " + weaponID + " can't be recycled");
            if (Amount(call.User, weaponID) < 1)
            {
                throw new Refusal(200, 404, "The player has no weapon " + weaponID);
            }

            Updates updates = call.Backend.Updates(call.User);
            Pay(updates, call.User, recipe["recycle_cost"]["currencies"]);
            updates.Set("weapons(" + weaponID + ").amount", Amount(call.User, weaponID) - 1);
            updates.WeaponXP((int)weapon["weapon_type_id"], (int)recipe["recycle_reward"]);
            return new WeaponRecycledResponse { Data = new PlayerRecycledChangeData { InventoryUpdates = updates.ToArray() } };
        }
    }
}
