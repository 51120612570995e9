// Stands in for the game's web backend: the progress endpoints (bounty boxes, challenges, directives, the chroma
// promotion). Each answers the inventory updates it applied to the stored user, e.g. "bounty_slots(1).is_full".
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SBM.WebServices.Data;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;

namespace Backend
{
    public static class ProgressRoutes
    {
        private const int NotEnoughParagon = 2005;

        public static void Register(Routes routes)
        {
            routes.User("/user/bounty/unlock", UnlockBounty);
            routes.User("/user/bounty/collect", call => CollectBounty(call, false));
            routes.User("/user/bounty/collect-with-currency", call => CollectBounty(call, true));
            routes.User("/user/challenge/collect", CollectChallenge);
            routes.User("/user/directive/collect", CollectDirective);
            routes.User("/user/directive/skip", SkipDirective);
            routes.User("/user/directive/refresh", RefreshDirectives);
            routes.User("/user/chroma", call =>
            {
                if (call.User.ChromaCollected)
                {
                    throw new Refusal(200, 409, "The promotion was collected already");
                }

                call.User.ChromaCollected = true;
                // The promotion's weapon, given as the store gives one
                Updates updates = call.Backend.Updates(call.User);
                StoreRoutes.Give(call, updates, StoreBundleItemType.WeaponMod, call.Backend.Settings.NewAccount.ChromaWeaponID, 1);
                return new CollectChromaResponse { InventoryUpdates = updates.ToArray() };
            });
        }

        private static BountySlot Slot(Call call)
        {
            int slotID = (int)call.Data["slot_id"];
            BountySlot slot = call.User.Data.BountySlots.FirstOrDefault(s => s.SlotID == slotID);
            if (slot == null || !slot.IsFull)
            {
                throw new Refusal(200, 404, "No bounty box in slot " + slotID);
            }

            return slot;
        }

        /// <summary>
        /// Starts decrypting a box: it is ready after its pack's open time.
        /// </summary>
        private static object UnlockBounty(Call call)
        {
            BountySlot slot = Slot(call);
            if (slot.IsDecrypting || call.User.Data.BountySlots.Any(s => s.IsDecrypting))
            {
                throw new Refusal(200, 409, "A bounty box is decrypting already");
            }

            JObject pack = call.Backend.Catalog.Get("packs", slot.PackID);
            string path = "bounty_slots(" + slot.SlotID + ")";
            Updates updates = call.Backend.Updates(call.User)
                .Set(path + ".is_unlocking", true)
                .Set(path + ".ready_by", Service.Now + (int)pack["open_time_in_minutes"] * 60L);
            return new UnlockBountyResponse { InventoryUpdates = updates.ToArray() };
        }

        /// <summary>
        /// Opens a decrypted box, or a decrypting one for paragon (the pack's cost for each interval left). The box
        /// gives a blueprint of a weapon type or perk the player doesn't own yet, else one more of a mod; a perk or mod
        /// first owned is one more armory unlock.
        /// </summary>
        private static object CollectBounty(Call call, bool withCurrency)
        {
            BountySlot slot = Slot(call);
            JObject pack = call.Backend.Catalog.Get("packs", slot.PackID);
            Updates updates = call.Backend.Updates(call.User);
            long left = slot.ReadyBy - Service.Now;

            if (withCurrency)
            {
                if (!slot.IsDecrypting)
                {
                    throw new Refusal(200, 409, "The bounty box isn't decrypting");
                }

                int intervals = (int)Math.Ceiling(Math.Max(0, left) / (60.0 * (int)pack["minutes_per_interval"]));
                int cost = intervals * (int)pack["cost_per_interval"];
                if (call.User.Data.Profile.Paragon < cost)
                {
                    throw new Refusal(200, NotEnoughParagon, "Not enough paragon");
                }

                updates.Paragon(-cost);
            }
            else if (!slot.IsDecrypting || left > 0)
            {
                throw new Refusal(200, 409, "The bounty box isn't decrypted yet");
            }

            Award(call, updates);
            string path = "bounty_slots(" + slot.SlotID + ")";
            updates.Set(path + ".is_full", false).Set(path + ".is_unlocking", false).Set(path + ".ready_by", 0L).Set(path + ".pack_id", 0);
            return new UnlockBountyResponse { InventoryUpdates = updates.ToArray() };
        }

        private static void Award(Call call, Updates updates)
        {
            UserData data = call.User.Data;
            foreach (JObject type in call.Backend.Catalog.All("weapon_types"))
            {
                int typeID = (int)type["id"];
                PlayerWeaponType owned = data.WeaponTypes.FirstOrDefault(t => t.ID == typeID);
                int needed = (int)type["blueprints_needed"];
                if (needed > 0 && (owned == null || !owned.IsOwned))
                {
                    int collected = (owned?.BluePrintsCollected ?? 0) + 1;
                    updates.Set("weapon_types(" + typeID + ").blueprints_collected", collected);
                    if (collected >= needed)
                    {
                        updates.Set("weapon_types(" + typeID + ").is_owned", true);
                    }

                    return;
                }
            }

            foreach (JObject perk in call.Backend.Catalog.All("perks"))
            {
                int perkID = (int)perk["id"];
                PlayerPerkData owned = data.Perks.FirstOrDefault(p => p.ID == perkID);
                int needed = (int)perk["blueprints_needed"];
                if (needed > 0 && (owned == null || !owned.IsOwned))
                {
                    int collected = (owned?.BlueprintsCollected ?? 0) + 1;
                    updates.Set("perks(" + perkID + ").blueprints_collected", collected);
                    if (collected >= needed)
                    {
                        updates.Set("perks(" + perkID + ").is_owned", true).ArmoryUnlock();
                    }

                    return;
                }
            }

            // Every blueprint is in: one more of the first mod (a weapon that isn't stock)
            JObject mod = call.Backend.Catalog.All("weapons").First(w => (int)w["rarity_id"] > 0 && (int)w["weapon_type_id"] > 0);
            int modID = (int)mod["id"];
            if (data.Weapons.All(w => w.ID != modID))
            {
                updates.ArmoryUnlock();
            }

            updates.Set("weapons(" + modID + ").amount", (data.Weapons.FirstOrDefault(w => w.ID == modID)?.Amount ?? 0) + 1);
        }

        /// <summary>
        /// Collects the active level of a challenge (the level after the last collected one), when its progress
        /// reaches the level's target; pays the level's gold and counts the level in the profile's challenge unlocks.
        /// </summary>
        private static object CollectChallenge(Call call)
        {
            int challengeID = (int)call.Data["challenge_id"];
            JObject challenge = call.Backend.Catalog.Get("challenges", challengeID);
            UserChallengeData progress = call.User.Data.Challenges.FirstOrDefault(c => c.ID == challengeID) ?? new UserChallengeData { ID = challengeID };
            int level = progress.LastLevelCollected + 1;
            int target = (int)((int)challenge["requirement_amount"] * Math.Pow((double)challenge["requirement_multiplier"], level));
            if (progress.ProgressAmount < target)
            {
                throw new Refusal(200, 409, "The challenge isn't complete: " + progress.ProgressAmount + " of " + target);
            }

            int reward = (int)((int)challenge["reward_gold"] * Math.Pow((double)challenge["reward_multiplier"], level));
            Updates updates = call.Backend.Updates(call.User)
                .Set("challenges(" + challengeID + ").last_level_collected", level)
                .Set("challenges(" + challengeID + ").current_level", level + 1)
                .Set("profile.total_challenge_unlocks", call.User.Data.Profile.TotalChallengeUnlocks + 1)
                .Gold(reward);
            return new CollectChallengeResponse { InventoryUpdates = updates.ToArray() };
        }

        private static AssignedDirectiveData Directive(Call call)
        {
            int directiveID = (int)call.Data["directive_id"];
            return call.User.Data.Directives.FirstOrDefault(d => d.ID == directiveID && d.IsActive) ?? throw new Refusal(200, 404, "No active directive " + directiveID);
        }

        /// <summary>
        /// Collects a completed directive's reward; the next one of its difficulty comes after the settings' wait.
        /// </summary>
        private static object CollectDirective(Call call)
        {
            AssignedDirectiveData directive = Directive(call);
            if (!directive.IsComplete || directive.IsCollected)
            {
                throw new Refusal(200, 409, "The directive isn't complete or was collected");
            }

            string path = "directives(" + directive.ID + ")";
            Updates updates = call.Backend.Updates(call.User)
                .Set(path + ".is_collected", true)
                .Set(path + ".times_completed", directive.TimesCompleted + 1)
                .Set(path + ".next_directive", Service.Now + call.Backend.Settings.NewAccount.DirectiveMinutes * 60L)
                .Gold(call.Backend.DirectiveReward(directive));
            return new DirectiveResponse { InventoryUpdate = updates.ToArray() };
        }

        /// <summary>
        /// Skips a directive for another one of the catalog (the next id round), once a skip is due.
        /// </summary>
        private static object SkipDirective(Call call)
        {
            AssignedDirectiveData directive = Directive(call);
            if (call.User.Data.Profile.DateNextDirectiveSkip > Service.Now)
            {
                throw new Refusal(200, 409, "No skip is due yet");
            }

            Updates updates = call.Backend.Updates(call.User)
                .Set("directives(" + directive.ID + ").is_active", false)
                .Set("directives(" + directive.ID + ").times_skipped", directive.TimesSkipped + 1);
            Assign(call, updates, directive.Difficulty, NextDirective(call, directive.ID));
            updates.Set("profile.date_next_directive_skip", Service.Now + call.Backend.Settings.NewAccount.DirectiveSkipMinutes * 60L);
            return new DirectiveResponse { InventoryUpdate = updates.ToArray() };
        }

        private static int NextDirective(Call call, int directiveID)
        {
            int[] ids = call.Backend.Catalog.All("directives").Select(d => (int)d["id"]).ToArray();
            int[] free = ids.Where(id => !call.User.Data.Directives.Any(d => d.ID == id && d.IsActive)).ToArray();
            return free.Length == 0 ? directiveID : free.FirstOrDefault(id => id > directiveID, free[0]);
        }

        private static void Assign(Call call, Updates updates, int difficulty, int directiveID)
        {
            string path = "directives(" + directiveID + ")";
            updates.Set(path + ".difficulty", difficulty).Set(path + ".is_active", true).Set(path + ".is_collected", false)
                .Set(path + ".progress_amount", 0).Set(path + ".completed", false).Set(path + ".next_directive", 0L);
        }

        /// <summary>
        /// The active directives (the client drops its own and takes these): a collected one whose wait is over is
        /// followed by another of its difficulty.
        /// </summary>
        private static object RefreshDirectives(Call call)
        {
            Updates updates = call.Backend.Updates(call.User);
            foreach (AssignedDirectiveData directive in call.User.Data.Directives.Where(d => d.IsActive).ToList())
            {
                if (directive.IsCollected && directive.NextDirectiveTime <= Service.Now)
                {
                    updates.Set("directives(" + directive.ID + ").is_active", false);
                    Assign(call, updates, directive.Difficulty, NextDirective(call, directive.ID));
                }
                else
                {
                    updates.Set("directives(" + directive.ID + ").is_active", true);
                }
            }

            return new DirectiveResponse { InventoryUpdate = updates.ToArray() };
        }
    }
}
