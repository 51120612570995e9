/*
 * Reads the DataService catalog the way the game's code uses it: weapons and loadouts, weapon-type
 * XP goals, perks, playlists with their modes and maps, localization ids for mode goals, and mod
 * recipes. Unknown ids are checked to come back null or zero rather than throw, except when
 * building a loadout.
 */
using System;
using System.Linq;
using NorviRio.Core;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.UI.Localization;
using Source.Game.UI.Menus.Armory;
using Xunit;

namespace Game.Tests
{
    public class GameDataTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own DataService.
        /// </summary>
        private readonly IDataService _data = new DataService();

        [Fact]
        public void OfflineTestUserLoadoutResolvesToAPrimaryAndASecondaryWeapon()
        {
            // ZalbenexServer gives unauthenticated (offline) players primary 1 and secondary 21
            LoadoutInfo loadout = new LoadoutInfo(_data.GetWeapon(1), _data.GetWeapon(21));

            Assert.Equal("Blaster", loadout.PrimaryWeapon.Name);
            Assert.True(loadout.PrimaryWeapon.WeaponType.IsPrimary);
            Assert.Equal(120f, loadout.PrimaryWeapon.ShootInterval);
            Assert.Equal(20, loadout.PrimaryWeapon.Ammo);

            Assert.Equal(3, loadout.SecondaryWeapon.WeaponTypeID);
            Assert.False(loadout.SecondaryWeapon.WeaponType.IsPrimary);
            Assert.Equal(1000, loadout.SecondaryWeapon.ShootRelease);
            Assert.True(loadout.SecondaryWeapon.IsExploding);
        }

        [Fact]
        public void UnknownWeaponIsNullAndNoLoadoutIsMadeOfIt()
        {
            Assert.Null(_data.GetWeapon(999));
            // Assert.Throws matches the exact type, so LoadoutInfo must throw a plain Exception,
            // not a subclass, when its primary weapon is null.
            Assert.Throws<Exception>(() => new LoadoutInfo(_data.GetWeapon(999), _data.GetWeapon(21)));
        }

        [Fact]
        public void WeaponTypeLevelGoalsDriveTheArmoryXPBar()
        {
            WeaponType blaster = _data.GetWeaponType(_data.GetWeapon(2).WeaponTypeID);

            // For level 2 at 800 XP, the bar's numerator and denominator must come out as 300 and
            // 1000.
            WeaponUtils.CalculateDisplayXPForLevel(blaster, 2, 800, out int numerator, out int denominator);
            Assert.Equal(300, numerator);
            Assert.Equal(1000, denominator);
            Assert.Equal(5000, WeaponUtils.GetXPToCompleteLevel(blaster, 5));

            // An id with no weapon type in the catalog gives callers a denominator of 0 rather
            // than an exception.
            WeaponUtils.CalculateDisplayXPForLevel(_data.GetWeaponType(99), 2, 800, out numerator, out denominator);
            Assert.Equal(0, denominator);
        }

        [Fact]
        public void PerkFoundByItsPerkTypeValue()
        {
            Perk perk = _data.GetPerk(1);

            Assert.Equal("Trigger Happy", perk.Name);
            Assert.Equal(8f, perk.DurationTime);
            // An unknown perk value yields null.
            Assert.Null(_data.GetPerk(99));
        }

        [Fact]
        public void CustomGameTemplatePlaylistAndTheModesOfTheQuickPlayPlaylist()
        {
            // ZalbenexServer builds custom games from playlist 3, and rooms from the first mode of a playlist
            Playlist custom = _data.GetPlaylist(3);
            Assert.False(custom.IsVisible);
            Assert.Equal(1, custom.ConfigID);
            // The template playlist's ConfigID must resolve to a room config.
            Assert.NotNull(_data.GetRoomConfig(custom.ConfigID));

            Playlist quickPlay = _data.GetPlaylist(1);
            Assert.Equal("1,2,3", quickPlay.GameModeList);
            GameMode ffa = _data.GetGameMode(1);
            GameMode tdm = _data.GetGameMode(2);
            Assert.False(ffa.IsTeamBased);
            Assert.True(tdm.IsTeamBased);
            // The map ids keep their listed order, 2 then 1, and the first one picks the map
            // asset.
            Assert.Equal(new[] { 2, 1 }, tdm.ParsedMapIDs);
            Assert.Equal("arena_skyline", _data.GetMap(tdm.ParsedMapIDs[0]).Asset);

            Assert.Null(_data.GetPlaylist(42));
        }

        [Fact]
        public void EachGameModesKeyNamesItsGoalText()
        {
            // The round state bar shows the goal of a mode it hears of by the text id "<key>_goal"
            foreach (GameMode mode in _data.GameModes)
            {
                // Enum.Parse is case-sensitive and throws when LocID has no "<key>_goal" member,
                // which fails the test; the text it finds must also not be "INVALID".
                Assert.NotEqual("INVALID", new Localization().GetString((int)Enum.Parse(typeof(LocID), mode.Key + "_goal")));
            }
        }

        [Fact]
        public void EachModOfAWeaponTypeHasTheRecipeTheModScreenReads()
        {
            // ModSelection reads the recipe of the mod it selects and of each of its ingredients, themselves mods
            foreach (Weapon mod in _data.Weapons.Where(w => w.WeaponType != null))
            {
                Assert.NotNull(_data.GetWeaponRecipe(mod.ID));
            }
        }
    }
}
