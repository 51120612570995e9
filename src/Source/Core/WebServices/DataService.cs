/*
 * Loads the game's static catalog once, in the constructor, from a JSON file beside the game's
 * assembly, then builds an ID-keyed dictionary for each record kind that has a by-ID lookup. The
 * public lists hand out the catalog's own list instances, while each Get method reads its
 * dictionary and yields null for an unknown ID. Weapons are linked to their weapon type during
 * construction, so the type index must be built before that loop runs. Nothing is reloaded
 * afterwards; the indexes reflect the file as it was read.
 */
using Newtonsoft.Json;
using SBM.WebServices.Data;
using Source.Core.WebServices.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace Source.Core.WebServices {
    /// <summary>
    /// The game's static catalog, read from the data file shipped with the game
    /// (Data/GameData.json next to the game's assembly).
    /// </summary>
    public sealed class DataService : IDataService {
        /// <summary>
        /// Where the catalog is, relative to the directory the game runs from.
        /// </summary>
        public const string DataFile = "Data/GameData.json";

        /// <summary>
        /// Every challenge is counted as this many levels in TotalChallengeLevelCount.
        /// </summary>
        private const int LevelsPerChallenge = 5;

        /// <summary>
        /// The deserialized file; its lists back the public list properties and the indexes below.
        /// </summary>
        private Catalog _catalog;
        /// <summary>
        /// One index per record kind, keyed by each record's ID and filled only in the constructor;
        /// changes made to the public lists later do not reach these dictionaries.
        /// </summary>
        private Dictionary<int, Weapon> _weapons;
        private Dictionary<int, WeaponType> _weaponTypes;
        private Dictionary<int, WeaponRecipe> _weaponRecipes;
        private Dictionary<int, Perk> _perks;
        private Dictionary<int, Avatar> _avatars;
        private Dictionary<int, Badge> _badges;
        private Dictionary<int, Medal> _medals;
        private Dictionary<int, Map> _maps;
        private Dictionary<int, GameMode> _gameModes;
        private Dictionary<int, Playlist> _playlists;
        private Dictionary<int, RoomConfig> _roomConfigs;
        private Dictionary<int, Pack> _packs;
        private Dictionary<int, Level> _levels;
        private Dictionary<int, StoreBundleData> _storeBundles;
        private Dictionary<int, DirectiveData> _directives;

        public DataService() {
            // File.ReadAllText throws when the file is absent, so a missing data file makes the
            // service fail to construct.
            string path = Path.Combine(AppContext.BaseDirectory, DataFile);
            _catalog = JsonConvert.DeserializeObject<Catalog>(File.ReadAllText(path));

            // Index adds with Dictionary.Add, so two records of one kind sharing an ID throw
            // ArgumentException here.
            _weapons = Index(_catalog.Weapons, w => w.ID);
            _weaponTypes = Index(_catalog.WeaponTypes, t => t.ID);
            _weaponRecipes = Index(_catalog.WeaponRecipes, r => r.ID);
            _perks = Index(_catalog.Perks, p => p.ID);
            _avatars = Index(_catalog.Avatars, a => a.ID);
            _badges = Index(_catalog.Badges, b => b.ID);
            _medals = Index(_catalog.Medals, m => m.ID);
            _maps = Index(_catalog.Maps, m => m.ID);
            _gameModes = Index(_catalog.GameModes, m => m.ID);
            _playlists = Index(_catalog.Playlists, p => p.ID);
            _roomConfigs = Index(_catalog.RoomConfigs, c => c.ID);
            _packs = Index(_catalog.Packs, p => p.ID);
            _levels = Index(_catalog.Levels, l => l.ID);
            _storeBundles = Index(_catalog.StoreBundles, b => b.ID);
            _directives = Index(_catalog.Directives, d => d.ID);

            // Runs after the weapon type index exists; a weapon whose WeaponTypeID matches no
            // weapon type gets a null WeaponType.
            foreach (Weapon weapon in _catalog.Weapons) {
                weapon.WeaponType = GetWeaponType(weapon.WeaponTypeID);
            }
        }

        public List<Weapon> Weapons => _catalog.Weapons;
        public List<WeaponType> WeaponTypes => _catalog.WeaponTypes;
        public List<Perk> Perks => _catalog.Perks;
        public List<Avatar> Avatars => _catalog.Avatars;
        public List<Badge> Badges => _catalog.Badges;
        public List<BadgeCategory> BadgeCategtories => _catalog.BadgeCategories;
        public List<Medal> Medals => _catalog.Medals;
        public List<MedalCategory> MedalCategories => _catalog.MedalCategories;
        public List<Challenge> Challenges => _catalog.Challenges;
        public List<ChallengeCategory> ChallengeCategories => _catalog.ChallengeCategories;
        public List<GameMode> GameModes => _catalog.GameModes;
        public List<Playlist> Playlists => _catalog.Playlists;
        public List<Pack> Packs => _catalog.Packs;
        public List<StoreBundleData> StoreBundles => _catalog.StoreBundles;
        public List<StoreBundleCategoryData> StoreBundleCategories => _catalog.StoreBundleCategories;

        /// <summary>
        /// For example, 12 challenges give 12 × 5 = 60 levels.
        /// </summary>
        public int TotalChallengeLevelCount => _catalog.Challenges.Count * LevelsPerChallenge;

        public int TotalArmoryCount {
            get {
                int mods = 0;
                foreach (Weapon weapon in _catalog.Weapons) {
                    // Only weapons with a positive weapon type ID count as mods; e.g. three
                    // weapons with type IDs 0, 4 and 4 plus 2 perks and 5 avatars give 2 + 2 + 5 =
                    // 9.
                    if (weapon.WeaponTypeID > 0) {
                        mods++;
                    }
                }

                return mods + _catalog.Perks.Count + _catalog.Avatars.Count;
            }
        }

        public Weapon GetWeapon(int id) => Find(_weapons, id);

        /// <summary>
        /// Scans the weapons in file order and returns the first of the given type whose rarity is
        /// the original rarity, or null when none is; unlike the other lookups it uses no index.
        /// </summary>
        public Weapon GetBaseWeapon(int weaponTypeID) {
            foreach (Weapon weapon in _catalog.Weapons) {
                if (weapon.WeaponTypeID == weaponTypeID && weapon.RarityID == DataServiceConstants.Weapon_Rarity_OriginalID) {
                    return weapon;
                }
            }

            return null;
        }

        public WeaponType GetWeaponType(int id) => Find(_weaponTypes, id);
        /// <summary>
        /// The recipe index is keyed by each recipe's own ID, so this finds a weapon's recipe only
        /// where the recipe carries that weapon's ID.
        /// </summary>
        public WeaponRecipe GetWeaponRecipe(int weaponID) => Find(_weaponRecipes, weaponID);
        public Perk GetPerk(int id) => Find(_perks, id);
        public Avatar GetAvatar(int id) => Find(_avatars, id);
        public Badge GetBadge(int id) => Find(_badges, id);
        public Medal GetMedal(int id) => Find(_medals, id);
        public Map GetMap(int id) => Find(_maps, id);
        public GameMode GetGameMode(int id) => Find(_gameModes, id);
        public Playlist GetPlaylist(int id) => Find(_playlists, id);
        public RoomConfig GetRoomConfig(int id) => Find(_roomConfigs, id);
        public Pack GetPack(int id) => Find(_packs, id);
        public Level GetLevel(int id) => Find(_levels, id);
        public StoreBundleData GetStoreBundleData(int id) => Find(_storeBundles, id);
        public DirectiveData GetDirectiveData(int id) => Find(_directives, id);

        /// <summary>
        /// Builds a dictionary from a record list using the given key selector; an empty list gives
        /// an empty dictionary.
        /// </summary>
        private static Dictionary<int, T> Index<T>(List<T> records, Func<T, int> id) {
            Dictionary<int, T> index = new Dictionary<int, T>();
            foreach (T record in records) {
                index.Add(id(record), record);
            }

            return index;
        }

        private static T Find<T>(Dictionary<int, T> index, int id) where T : class {
            // On a miss TryGetValue leaves record at its default, which the class constraint makes
            // null.
            index.TryGetValue(id, out T record);
            return record;
        }

        /// <summary>
        /// The data file's shape: one list of each kind of record.
        /// </summary>
        private sealed class Catalog {
            /// <summary>
            /// Each list starts empty, so a key missing from the file leaves an empty list instead
            /// of null; the category lists, challenges and store bundle categories are only exposed
            /// as lists, while directives, maps, room configs, levels and weapon recipes are only
            /// reachable through their lookups.
            /// </summary>
            [JsonProperty("weapons")] public List<Weapon> Weapons = new List<Weapon>();
            [JsonProperty("weapon_types")] public List<WeaponType> WeaponTypes = new List<WeaponType>();
            [JsonProperty("weapon_recipes")] public List<WeaponRecipe> WeaponRecipes = new List<WeaponRecipe>();
            [JsonProperty("perks")] public List<Perk> Perks = new List<Perk>();
            [JsonProperty("avatars")] public List<Avatar> Avatars = new List<Avatar>();
            [JsonProperty("badges")] public List<Badge> Badges = new List<Badge>();
            [JsonProperty("badge_categories")] public List<BadgeCategory> BadgeCategories = new List<BadgeCategory>();
            [JsonProperty("medals")] public List<Medal> Medals = new List<Medal>();
            [JsonProperty("medal_categories")] public List<MedalCategory> MedalCategories = new List<MedalCategory>();
            [JsonProperty("challenges")] public List<Challenge> Challenges = new List<Challenge>();
            [JsonProperty("challenge_categories")] public List<ChallengeCategory> ChallengeCategories = new List<ChallengeCategory>();
            [JsonProperty("directives")] public List<DirectiveData> Directives = new List<DirectiveData>();
            [JsonProperty("maps")] public List<Map> Maps = new List<Map>();
            [JsonProperty("game_modes")] public List<GameMode> GameModes = new List<GameMode>();
            [JsonProperty("playlists")] public List<Playlist> Playlists = new List<Playlist>();
            [JsonProperty("room_configs")] public List<RoomConfig> RoomConfigs = new List<RoomConfig>();
            [JsonProperty("packs")] public List<Pack> Packs = new List<Pack>();
            [JsonProperty("levels")] public List<Level> Levels = new List<Level>();
            [JsonProperty("store_bundles")] public List<StoreBundleData> StoreBundles = new List<StoreBundleData>();
            [JsonProperty("store_bundle_categories")] public List<StoreBundleCategoryData> StoreBundleCategories = new List<StoreBundleCategoryData>();
        }
    }
}
