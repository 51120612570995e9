// Stands in for the game's web backend: the store. Bundles bought with game currency (/user/purchase/with-game-
// currency) give their items, refused when the player has too little; the real-money endpoints answer unpaid: no
// purchase is initialized, verified or redeemed.
using System.Linq;
using Newtonsoft.Json.Linq;
using SBM.WebServices.Data;
using Source.Core.WebServices.Responses.User;

namespace Backend
{
    public static class StoreRoutes
    {
        public static void Register(Routes routes)
        {
            routes.User("/user/purchase/with-game-currency", Buy);
            routes.User("/purchase/initialize", call => throw Unpaid());
            routes.User("/purchase/verify", call => throw Unpaid());
            routes.User("/user/purchase/redeem", call => throw Unpaid());
        }

        private static Refusal Unpaid()
        {
            return new Refusal(200, 402, "The store takes no payments: no purchase is verified");
        }

        private static object Buy(Call call)
        {
            var currency = (StoreBundleItemType)(int)call.Data["currency"];
            int bundleID = (int)call.Data["bundle_id"];
            JObject bundle = call.Backend.Catalog.Get("store_bundles", bundleID);
            bool gold = currency == StoreBundleItemType.Gold;
            int price = (int)bundle[gold ? "price_gold" : "price_paragon"];
            int has = gold ? call.User.Data.Profile.Gold : call.User.Data.Profile.Paragon;
            if (price <= 0 || has < price)
            {
                throw new Refusal(200, 402, price <= 0 ? "The bundle isn't sold for that currency" : "Not enough " + (gold ? "gold" : "paragon"));
            }

            Updates updates = call.Backend.Updates(call.User);
            if (gold) updates.Gold(-price); else updates.Paragon(-price);

            foreach (JToken item in bundle["items"])
            {
                Give(call, updates, (StoreBundleItemType)(int)item["item_type_id"], (int)item["item_id"], (int)item["amount"]);
            }

            return new PurchaseWithGameCurrencyResponse
            {
                InventoryUpdates = updates.ToArray(),
                Data = new PurchaseWithGameCurrencyResponseData
                {
                    BundleID = bundleID, Currency = (int)currency, CurrencyAmountLeft = gold ? call.User.Data.Profile.Gold : call.User.Data.Profile.Paragon
                }
            };
        }

        internal static void Give(Call call, Updates updates, StoreBundleItemType type, int id, int amount)
        {
            var data = call.User.Data;
            switch (type)
            {
                case StoreBundleItemType.Gold:
                case StoreBundleItemType.InGameGold:
                    updates.Gold(amount);
                    break;
                case StoreBundleItemType.Paragon:
                case StoreBundleItemType.InGameParagon:
                    updates.Paragon(amount);
                    break;
                case StoreBundleItemType.WeaponMod:
                    if (data.Weapons.All(w => w.ID != id))
                    {
                        updates.ArmoryUnlock();
                    }
                    updates.Set("weapons(" + id + ").amount", (data.Weapons.FirstOrDefault(w => w.ID == id)?.Amount ?? 0) + amount);
                    int typeID = (int)call.Backend.Catalog.Get("weapons", id)["weapon_type_id"];
                    if (!data.WeaponTypes.Any(t => t.ID == typeID && t.IsOwned))
                    {
                        updates.Set("weapon_types(" + typeID + ").is_owned", true);
                    }
                    break;
                case StoreBundleItemType.Blueprint:
                    updates.Set("weapon_types(" + id + ").blueprints_collected", (data.WeaponTypes.FirstOrDefault(t => t.ID == id)?.BluePrintsCollected ?? 0) + amount);
                    break;
                case StoreBundleItemType.Perk:
                    if (!data.Perks.Any(p => p.ID == id && p.IsOwned))
                    {
                        updates.ArmoryUnlock();
                    }
                    updates.Set("perks(" + id + ").is_owned", true);
                    break;
                case StoreBundleItemType.Avatar:
                    if (!data.Avatars.Any(a => a.ID == id && a.IsOwned))
                    {
                        updates.ArmoryUnlock();
                    }
                    updates.Set("avatars(" + id + ").is_owned", true);
                    break;
                case StoreBundleItemType.Badge:
                    updates.Set("badges(" + id + ").is_owned", true);
                    break;
            }
        }
    }
}
