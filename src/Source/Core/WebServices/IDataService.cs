using SBM.WebServices.Data;
using Source.Core.WebServices.Data;
using System.Collections.Generic;

namespace Source.Core.WebServices {
    /// <summary>
    /// The game's static catalog: weapons, perks, avatars, badges, medals, challenges, directives,
    /// maps, game modes, playlists, room configs, packs, ranks and store bundles.
    /// Every lookup by ID returns null when the ID is unknown.
    /// </summary>
    public interface IDataService {
        List<Weapon> Weapons { get; }
        List<WeaponType> WeaponTypes { get; }
        List<Perk> Perks { get; }
        List<Avatar> Avatars { get; }
        List<Badge> Badges { get; }
        List<BadgeCategory> BadgeCategtories { get; }
        List<Medal> Medals { get; }
        List<MedalCategory> MedalCategories { get; }
        List<Challenge> Challenges { get; }
        List<ChallengeCategory> ChallengeCategories { get; }
        List<GameMode> GameModes { get; }
        List<Playlist> Playlists { get; }
        List<Pack> Packs { get; }
        List<StoreBundleData> StoreBundles { get; }
        List<StoreBundleCategoryData> StoreBundleCategories { get; }

        /// <summary>
        /// The number of challenge levels there are to complete.
        /// </summary>
        int TotalChallengeLevelCount { get; }

        /// <summary>
        /// The number of armory items there are to unlock: weapon mods, perks and avatars.
        /// </summary>
        int TotalArmoryCount { get; }

        Weapon GetWeapon(int id);

        /// <summary>
        /// The stock weapon of a weapon type.
        /// </summary>
        Weapon GetBaseWeapon(int weaponTypeID);

        WeaponType GetWeaponType(int id);

        /// <summary>
        /// The recipe of a weapon, by the weapon's ID.
        /// </summary>
        WeaponRecipe GetWeaponRecipe(int weaponID);

        Perk GetPerk(int id);
        Avatar GetAvatar(int id);
        Badge GetBadge(int id);
        Medal GetMedal(int id);
        Map GetMap(int id);
        GameMode GetGameMode(int id);
        Playlist GetPlaylist(int id);
        RoomConfig GetRoomConfig(int id);
        Pack GetPack(int id);
        Level GetLevel(int id);
        StoreBundleData GetStoreBundleData(int id);
        DirectiveData GetDirectiveData(int id);
    }
}
