/*
 * Holds the signed-in player's UserData and token, plus two lookups derived from it: the owned
 * amount per weapon ID, and, per weapon type, per-rarity counts of owned weapons against all
 * weapons listed by the data service. Assigning UserData rebuilds both lookups and, when settings
 * are injected, saves the data as the last logged user. Server inventory updates arrive as dotted
 * paths that Pathing writes into UserData. Weapon amount paths also patch the amount lookup,
 * blueprint paths can report a weapon unlock to telemetry, and profile gold or paragon paths fire
 * the currency signal once after the batch. Most getters scan UserData arrays linearly and return
 * null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Game.UI.Menus.Settings;
using SBM.DependencyInjection;
using SBM.Logging;
using UnityEngine;
using UserData = Source.Core.WebServices.Data.UserData;

namespace Source.Core.Caches
{
    [Serializable]
    public sealed class PlayerCache : IPlayerCache, IDisposable
    {
        /// <summary>
        /// Path segments compared with the split parts of update paths in ProcessInventoryUpdates;
        /// the comparison is exact, case-sensitive string equality.
        /// </summary>
        const string PlayerWeaponPath = "weapons";
        const string PlayerWeaponTypesPath = "weapon_types";
        const string BlueprintsCollectedPath = "blueprints_collected";
        const string AmountPath = "amount";
        const string ProfilePath = "profile";
        const string GoldPath = "gold";
        const string ParagonPath = "paragon";
        
        private UserData _userData;
        private string _userToken;
        /// <summary>
        /// Maps weapon ID to owned amount. It is rebuilt from UserData.Weapons on assignment and
        /// patched by inventory updates, and it backs the ingredient checks.
        /// </summary>
        private Dictionary<int, int> _weaponIngredients;
        /// <summary>
        /// Maps weapon type ID to one entry per rarity, holding Count (owned weapons) and
        /// MaxNumberOfMods (all listed weapons) for that type and rarity; filled by
        /// GatherWeaponTypeAmounts.
        /// </summary>
        private Dictionary<int, List<PlayerWeaponRarityData>> _playerWeaponTotals;
        
        public PlayerCache(ISBMLog logger, Pathing pathing, IDataService dataService)
        {
            Logger = logger;
            Pathing = pathing;
            DataService = dataService;
            _weaponIngredients = new Dictionary<int, int>();
            _playerWeaponTotals = new Dictionary<int, List<PlayerWeaponRarityData>>();
            
            // Done once, for the UserData type, before any ProcessInventoryUpdates call passes a
            // UserData instance to Pathing.
            Pathing.InitializePathCache(typeof(UserData));
        }

        /// <summary>
        /// The setter does more than store: it rebuilds both lookups and persists the value. The
        /// value must be non-null with a non-null Weapons array, because PopulateWeaponIngredients
        /// reads Weapons.Length.
        /// </summary>
        public UserData UserData { get => _userData; set => UpdateUserData(value); }
        public string UserToken { get => _userToken; set => _userToken = value; }
        
        private ISBMLog Logger { get; set; }

        private IDataService DataService { get; set; }
        
        private Pathing Pathing { get; set; }

        [Inject] private TelemetryService TelemetryService { get; set; }

        [Inject] private CurrencyUpdatedSignal CurrencyUpdatedSignal { get; set; }

        [Inject] private UserSettingsData UserSettings { get; set; }

        public string NotificationChannel { get; set; }
        
        /// <summary>
        /// Clears the lookups and drops references, so the instance must not be used afterwards;
        /// later calls that reach these fields throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            _weaponIngredients.Clear();
            _playerWeaponTotals.Clear();
            
            Logger = null;
            Pathing = null;
            _weaponIngredients = null;
            DataService = null;
            _playerWeaponTotals = null;
            UserSettings = null;
            CurrencyUpdatedSignal = null;
        }

        /// <summary>
        /// Rebuilds the lookup from scratch; Add throws ArgumentException if UserData.Weapons holds
        /// the same ID twice.
        /// </summary>
        private void PopulateWeaponIngredients()
        {
            var weapons = _userData.Weapons;
            _weaponIngredients.Clear();

            for (int i = 0; i < weapons.Length; i++)
            {
                PlayerWeaponData weapon = weapons[i];
                _weaponIngredients.Add(weapon.ID, weapon.Amount);
            }
        }

        /// <summary>
        /// Returns true only when every ingredient is held in the required amount and the summed
        /// gold and paragon costs stay within the profile balances. An empty ingredient list counts
        /// as met, and currency types other than gold and paragon are ignored. Example: gold 100
        /// with costs Gold 60 and Gold 50 gives 100 - 60 - 50 = -10, so the result is false.
        /// </summary>
        public bool CanCraftWeapons(WeaponRecipe weaponRecipe)
        {
            var canCraft = false;
            var weaponIngredients = weaponRecipe.Recipe.Weapons;
            var totalWeaponIngredientsFound = 0;
            
            // check if all weapon ingredients are met
            for (int i = 0; i < weaponIngredients.Length; i++)
            {
                WeaponIngredient weaponIngredient = weaponIngredients[i];
                if (HasWeaponIngredient(weaponIngredient.ID, weaponIngredient.Amount))
                {
                    totalWeaponIngredientsFound++;
                }
            }
            
            // if we met all weapon ingredients, check for currency
            if (totalWeaponIngredientsFound == weaponIngredients.Length)
            {
                var currencies = weaponRecipe.Recipe.Currencies;
                // The balances are copied into locals and reduced per cost, so the profile itself
                // is not changed here.
                var gold = _userData.Profile.Gold;
                var paragon = _userData.Profile.Paragon;

                for (int i = 0; i < currencies.Length; i++)
                {
                    CurrencyData weaponCurrency = currencies[i];
                    
                    if (weaponCurrency.Type == CurrencyType.Gold)
                    {
                        gold -= weaponCurrency.Amount;
                    }

                    if (weaponCurrency.Type == CurrencyType.Paragon)
                    {
                        paragon -= weaponCurrency.Amount;
                    }
                }

                if (gold >= 0 && paragon >= 0)
                {
                    canCraft = true;
                }
            }

            return canCraft;
        }

        /// <summary>
        /// An ID with no entry counts as not held, even when the required amount is zero or below.
        /// </summary>
        public bool HasWeaponIngredient(int weaponID, int amount)
        {
            var hasIngredient = false;
            var amountFound = 0;
        
            if (_weaponIngredients.TryGetValue(weaponID, out amountFound))
            {
                hasIngredient = amountFound >= amount;
            }
            
            return hasIngredient;
        }

        /// <summary>
        /// Returns 0 for weapons the player has no entry for.
        /// </summary>
        public int GetWeaponIngredient(int weaponID)
        {
            var amount = 0;
            _weaponIngredients.TryGetValue(weaponID, out amount);
            return amount;
        }

        /// <summary>
        /// Overwrites rather than adds the XP of the first matching weapon type; an unknown ID is
        /// ignored.
        /// </summary>
        public void UpdateWeaponTypeXP(int weaponTypeID, int xp)
        {
            for (int i = 0; i < _userData.WeaponTypes.Length; i++)
            {
                if (weaponTypeID == _userData.WeaponTypes[i].ID)
                {
                    _userData.WeaponTypes[i].XP = xp;
                    break;
                }
            }
        }

        /// <summary>
        /// Only IDs already in the lookup are updated here, whereas ProcessInventoryUpdates also
        /// adds new ones. The matching UserData entry is set too, so both agree, but the per-rarity
        /// totals are not recalculated.
        /// </summary>
        public void UpdateWeaponTotal(int weaponID, int amount)
        {
            if (_weaponIngredients.ContainsKey(weaponID))
            {
                _weaponIngredients[weaponID] = amount;
            }

            foreach (PlayerWeaponData playerWeaponData in _userData.Weapons)
            {
                if (playerWeaponData.ID == weaponID)
                {
                    playerWeaponData.Amount = amount;
                    break;
                }
            }
        }

        public void ProcessInventoryUpdates(InventoryUpdate[] updates)
        {
            if (updates == null)
                return;

            // The log lists each update as "path = amount", under a header that uses the singular
            // for a single update.
            StringBuilder log = new StringBuilder();

            if (updates.Length > 0)
            {
                if (updates.Length > 1)
                {
                    log.Append(updates.Length + " Inventory Updates:\n");
                }
                else
                {
                    log.Append("1 Inventory Update:\n");
                }

                for (int i = 0; i < updates.Length; i++)
                {
                    log.AppendFormat("{0} = {1}\n", updates[i].Path, updates[i].Amount);
                }

                Logger.Log(log.ToString());
            }

            var shouldNotifyCurrencyUpdate = false;

            // The whole update is first written into UserData; then the first two path segments
            // decide the cache side effects. Example: first token is an array named weapons with
            // Id 12, the second segment is amount, and Amount is 3, so the lookup entry for 12
            // becomes 3.
            for (int i = 0; i < updates.Length; i++)
            {
                InventoryUpdate update = updates[i];
                // Split always yields at least one element. A single-segment path is still passed
                // to SetValue before being logged as an error below.
                string[] parsedPath = update.Path.Split('.');

                Pathing.SetValue(_userData, parsedPath, update.Amount);

                // Special processing for the weapon ingredients cache
                if (parsedPath.Length > 1)
                {
                    PathToken firstToken = Pathing.PathifyToken(parsedPath[0]);
                    string secondToken = parsedPath[1];

                    // One match is enough; later currency paths in the batch skip this check, and
                    // the signal fires once after the loop. The first segment is compared as raw
                    // text, not as a parsed token.
                    if (!shouldNotifyCurrencyUpdate)
                    {
                        if (parsedPath[1] == GoldPath ||
                            parsedPath[1] == ParagonPath)
                        {
                            if (parsedPath[0] == ProfilePath)
                            {
                                shouldNotifyCurrencyUpdate = true;
                            }
                        }
                    }

                    // Unknown IDs are added as well, so weapons gained through updates become
                    // visible to HasWeaponIngredient and GetWeaponIngredient.
                    if (firstToken.IsArray && firstToken.Identifier == PlayerWeaponPath && secondToken == AmountPath)
                    {
                        int weaponID = firstToken.Id;
                        int weaponTotal = Convert.ToInt32(update.Amount);

                        if (_weaponIngredients.ContainsKey(weaponID))
                        {
                            _weaponIngredients[weaponID] = weaponTotal;
                        }
                        else
                        {
                            _weaponIngredients.Add(weaponID, weaponTotal);
                        }
                    }

                    // Telemetry is told only when the new blueprint count equals BlueprintsNeeded
                    // exactly, so an update that goes straight past that number reports nothing.
                    // Weapon types the data service doesn't know are skipped.
                    if (firstToken.IsArray && firstToken.Identifier == PlayerWeaponTypesPath && secondToken == BlueprintsCollectedPath)
                    {
                        var weaponTypeID = firstToken.Id;
                        var weaponTypeBlueprints = Convert.ToInt32(update.Amount);
                        var weaponType = DataService.GetWeaponType(weaponTypeID);

                        if (weaponType != null && weaponTypeBlueprints == weaponType.BlueprintsNeeded)
                        {
                            TelemetryService.UnlockWeapon(weaponTypeID);
                        }
                    }
                }
                else
                {
                    Logger.LogError("Could not parse empty path for " + update);
                }
            }

            // Fired after every update is applied, so listeners see the final balances. The null
            // check covers the property before injection and after Dispose.
            if (shouldNotifyCurrencyUpdate)
            {
                CurrencyUpdatedSignal?.Fire();
            }

            // Recomputed on every non-null batch, even one without weapon changes, because
            // ownership counts follow the amounts just written.
            GatherWeaponTypeAmounts();
        }

        /// <summary>
        /// Returns null when Loadouts is null or empty, or when no loadout has the ID.
        /// </summary>
        public LoadoutData GetLoadout(int loadoutID)
        {
            LoadoutData result = null;

            if (_userData.Loadouts != null && _userData.Loadouts.Length > 0)
            {
                foreach (LoadoutData loadoutData in _userData.Loadouts)
                {
                    if (loadoutData.ID == loadoutID)
                    {
                        result = loadoutData;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the array slot of the matching ID with the passed object; an unknown ID changes
        /// nothing. Unlike GetLoadout, this requires Loadouts to be non-null.
        /// </summary>
        public void SetLoadout(LoadoutData loadoutData)
        {
            LoadoutData[] loadouts = _userData.Loadouts;

            for (int i = 0; i < loadouts.Length; i++)
            {
                if (loadoutData.ID == loadouts[i].ID)
                {
                    loadouts[i] = loadoutData;
                    break;
                }
            }
        }

        /// <summary>
        /// Linear scan that returns null when no perk matches.
        /// </summary>
        public PlayerPerkData GetPlayerPerk(int id)
        {
            PlayerPerkData result = null;

            for (int i = 0, iMax = _userData.Perks.Length; i < iMax; i++)
            {
                PlayerPerkData playerPerkData = _userData.Perks[i];

                if (playerPerkData.ID == id)
                {
                    result = playerPerkData;
                    break;
                }
            }

            return result;
        }

        public AvatarData GetAvatarData(int avatarID)
        {
            AvatarData[] avatars = _userData.Avatars;
            AvatarData result = null;

            for (int i = 0; i < avatars.Length; i++)
            {
                AvatarData avatarData = avatars[i];
                if (avatarID == avatarData.ID)
                {
                    result = avatarData;
                    break;
                }
            }
            
            return result;
        }

        /// <summary>
        /// An unknown avatar counts as not owned.
        /// </summary>
        public bool IsAvatarOwned(int avatarID)
        {
            AvatarData avatarData = GetAvatarData(avatarID);
            
            return avatarData != null && avatarData.IsOwned;
        }

        /// <summary>
        /// The lookups are rebuilt before saving. When UserSettings is null, because it is not yet
        /// injected or was cleared by Dispose, the data is kept but not saved.
        /// </summary>
        private void UpdateUserData(UserData value)
        {
            _userData = value;
            PopulateWeaponIngredients();
            GatherWeaponTypeAmounts();
            
            if (UserSettings != null)
            {
                UserSettings.LastLoggedUserData = value;
                UserSettings.Save();
            }
        }

        /// <summary>
        /// Returns the amount of the first entry of the given type, or 0 when none matches. Later
        /// entries of the same type are ignored, unlike the summing in CanCraftWeapons.
        /// </summary>
        public int FindCurrency(CurrencyData[] currencies, CurrencyType type)
        {
            var amount = 0;
            
            for (int i = 0; i < currencies.Length; i++)
            {
                CurrencyData currencyData = currencies[i];

                if (currencyData.Type == type)
                {
                    amount = currencyData.Amount;
                    break;
                }
            }

            return amount;
        }

        /// <summary>
        /// Returns null when the player has no entry for the ID. GatherWeaponTypeAmounts calls this
        /// once per listed weapon, so that pass grows with the product of the two weapon counts.
        /// </summary>
        public PlayerWeaponData GetPlayerWeaponData(int id)
        {
            PlayerWeaponData result = null;
            PlayerWeaponData[] weapons = _userData.Weapons;

            for (int i = 0; i < weapons.Length; i++)
            {
                PlayerWeaponData playerWeaponData = weapons[i];
                
                if (id == playerWeaponData.ID)
                {
                    result = weapons[i];
                    break;
                }
            }

            return result;
        }
        
        public PlayerWeaponType GetWeaponType(int weaponTypeID)
        {
            PlayerWeaponType result = null;
            PlayerWeaponType[] weaponTypes = _userData.WeaponTypes;

            for (int i = 0; i < weaponTypes.Length; i++)
            {
                PlayerWeaponType weaponType = weaponTypes[i];

                if (weaponType.ID == weaponTypeID)
                {
                    result = weaponType;
                    break;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Null array entries are skipped, so empty bounty slots don't throw.
        /// </summary>
        public BountySlot GetBountySlot(int slotID)
        {
            BountySlot result = null;

            BountySlot[] bountySlots = _userData.BountySlots;

            for (int i = 0; i < bountySlots.Length; i++)
            {
                var bountySlot = bountySlots[i];

                if (bountySlot != null)
                {
                    if (bountySlot.SlotID == slotID)
                    {
                        result = bountySlot;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Weapons with a negative rarity ID or a type ID of zero or below are left out. When the
        /// data service lists no weapons, the previous totals are kept rather than cleared.
        /// Example: type 3 with two weapons of rarity 2, one owned, gives a single entry with Count
        /// 1 and MaxNumberOfMods 2.
        /// </summary>
        public void GatherWeaponTypeAmounts()
        {
            List<Weapon> weapons = DataService.Weapons;
            if (weapons != null && weapons.Count > 0)
            {
                int weaponCount = weapons.Count;
                _playerWeaponTotals.Clear();

                for (int i = 0; i < weaponCount; ++i)
                {
                    Weapon weapon = weapons[i];
                    int rarityID = weapon.RarityID;
                    int weaponTypeID = weapon.WeaponTypeID;
                    if (rarityID > -1 && weaponTypeID > 0)
                    {
                        PlayerWeaponData playerWeaponData = GetPlayerWeaponData(weapon.ID);
                        // Ownership means an entry with an amount above zero, counted once per
                        // weapon regardless of how many copies are held.
                        int count = playerWeaponData != null && playerWeaponData.Amount > 0 ? 1 : 0;
                        if (!_playerWeaponTotals.ContainsKey(weaponTypeID))
                        {
                            _playerWeaponTotals.Add(weaponTypeID, new List<PlayerWeaponRarityData>{new PlayerWeaponRarityData(rarityID, count, 1)});
                        }
                        else
                        {
                            List<PlayerWeaponRarityData> list = _playerWeaponTotals[weaponTypeID];
                            int listCount = list.Count;
                            bool found = false;
                            // The loop keeps scanning after a match, but only one entry per rarity
                            // is ever added, so at most one entry matches.
                            for (int j = 0; j < listCount; ++j)
                            {
                                PlayerWeaponRarityData data = list[j];
                                if (data.RarityID == rarityID)
                                {
                                    found = true;
                                    data.MaxNumberOfMods++;
                                    if (playerWeaponData != null && playerWeaponData.Amount > 0)
                                    {
                                        data.Count++;
                                    }
                                }
                            }

                            if (!found)
                            {
                                list.Add(new PlayerWeaponRarityData(rarityID, count, 1));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null and logs an error for a type with no totals, for example a type with no
        /// listed weapons, or when no gather has run yet.
        /// </summary>
        public List<PlayerWeaponRarityData> GetPlayerWeaponTotals(int weaponTypeID)
        {
            List<PlayerWeaponRarityData> data = null;
            if (!_playerWeaponTotals.TryGetValue(weaponTypeID, out data))
            {
                Logger.LogError("No Player weapon totals for WeaponTypeID: {0}", weaponTypeID);
            }

            return data;
        }
    }
}
