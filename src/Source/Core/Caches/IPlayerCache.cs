using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Game.Data;
using Source.Game.UI;

using System.Collections.Generic;

namespace Source.Core.Caches
{
    /// <summary>
    /// Client-side store of the current player's data, with lookups by ID for weapons, perks,
    /// avatars, loadouts and bounty slots.
    /// </summary>
    public interface IPlayerCache
    {
        /**
         * Contains information about the User that is
         * transient and can change.
         *
         * Any changes to this data will not be reflected on the
         * server without API calls.
         */
        UserData UserData { get; set; }

        string UserToken { get; set; }

        string NotificationChannel { get; set; }

        bool CanCraftWeapons(WeaponRecipe weaponRecipe);

        bool HasWeaponIngredient(int weaponID, int amount);

        int GetWeaponIngredient(int weaponID);

        /**
         * Update XP within weapon type using XP gained.
         *
         * Calculate cached leveling data to derive changes within UI views
         *
         * Notifies to refresh relevant Views (XP Bars)
         */
        void UpdateWeaponTypeXP(int weaponTypeID, int xp);

        /**
         * Update weapon total using quantity supplied
         */
        void UpdateWeaponTotal(int weaponID, int amount);
        
        /**
         * Process the inventory updates supplied from the payload of a successful
         * server action and recalculate relevant player inventory data
         */
        void ProcessInventoryUpdates(InventoryUpdate[] updates);

        LoadoutData GetLoadout(int loadoutID);

        void SetLoadout(LoadoutData loadout);

        /// <summary>
        /// Takes the currency array as an argument rather than reading it from the cache, so it
        /// works on any currency array passed in.
        /// </summary>
        int FindCurrency(CurrencyData[] currencies, CurrencyType type);

        PlayerWeaponType GetWeaponType(int weaponTypeID);

        PlayerWeaponData GetPlayerWeaponData(int id);

        BountySlot GetBountySlot(int slotID);

        PlayerPerkData GetPlayerPerk(int id);

        AvatarData GetAvatarData(int avatarID);

        bool IsAvatarOwned(int avatarID);

        /// <summary>
        /// Returns a list for one weapon type, not a single total.
        /// </summary>
        List<PlayerWeaponRarityData> GetPlayerWeaponTotals(int weaponTypeID);
    }
}
