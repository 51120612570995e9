using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The profile (job 33) and its medals and badges screens (jobs 31, 32), driven from the start: example/Boot, offline,
    /// the guest login with the last player's data, then clicks as a player's.
    /// </summary>
    public class ProfileJobTests
    {
        /// <summary>
        /// Turns every menu feature on. The online test inserts APISettings just after the opening
        /// brace.
        /// </summary>
        private const string Features = "{\"FeatureSettings\":{\"PlayButton\":true,\"HomeNavigation\":true,\"Armory\":true," +
            "\"Store\":true,\"Profile\":true,\"Clan\":true,\"Settings\":true,\"OmniMenu\":true,\"CurrencyView\":true,\"HomeValor\":true}}";

        /// <summary>
        /// A player wearing the Veteran badge (2), owning badges 1 and 2, with First Blood (1) x3, the top medal, and Longshot (10) x1, an
        /// average kill/death ratio of 1 and the last five rounds' 2, 0.5, 1.5, 0.25 and 1.
        /// </summary>
        private const string Player = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"level_id\":2,\"badge_id\":2," +
            "\"avatar_id\":1,\"perk_id\":1,\"top_medal\":1,\"total_kills\":10,\"total_deaths\":10,\"kd_round1\":2.0,\"kd_round2\":0.5,\"kd_round3\":1.5," +
            "\"kd_round4\":0.25,\"kd_round5\":1.0},\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}]," +
            "\"medals\":[{\"id\":1,\"amount\":3},{\"id\":10,\"amount\":1}],\"badges\":[{\"id\":1,\"is_owned\":true},{\"id\":2,\"is_owned\":true}],\"friends\":[],\"inbox\":[]}}";

        [Fact]
        public void TheOwnProfileShowsItsTopMedalGraphsTheRoundsBelowTheAverageBelowZeroAndOffersNoFriendRequestAnswer()
        {
            // The graph shows each round minus the average, total_kills / total_deaths = 10 / 10 =
            // 1. Round four's 0.25 shows as -0.75 and round one's 2 as 1.00.
            string screen = Run("screen").Output;

            // The top medal's sprite, from the medals' atlas
            Assert.Contains("bestMedalImage: image medal_first_blood", screen);

            // The graph's nodes run from the fifth round back to the first
            Assert.Contains("graphNodeSliders0: slider 0.00\n  graphNodeSliders1: slider -0.75\n  graphNodeSliders2: slider 0.50\n" +
                "  graphNodeSliders3: slider -0.50\n  graphNodeSliders4: slider 1.00\n  avgKillDeathRatioText: text \"1.0\"", screen);
            // The player's own profile carries no friend request to answer.
            Assert.DoesNotContain("friendAcceptButton", screen);
            Assert.DoesNotContain("friendRejectButton", screen);
        }

        [Fact]
        public void TheMedalsScreenShowsThePlayersMedalCountsPerCategoryAndTheChosenMedal()
        {
            // Category 1's first entry is Longshot, which becomes the selected medal. The frames
            // let the screen open, then settle after the click.
            string screen = Run("click medalsButton", "frames 60", "click medalCategoryViews1/entryListTransform/medalEntryPrefab(Clone)/button",
                "frames 5", "screen").Output;

            // Only earned medals carry a count; Double Kill has none.
            Assert.Contains("nameText: text \"Kills\"\n    button: button\n    unlockCountText: text \"x3\"\n    medalImage: image medal_first_blood\n    button: button\n" +
                "    medalImage: image medal_double_kill\n    button: button", screen);
            Assert.Contains("nameText: text \"Style\"\n    button: button\n    unlockCountText: text \"x1\"\n    medalImage: image medal_longshot\n    button: button\n" +
                "    medalImage: image medal_trick_shot\n    button: button", screen);
            Assert.Contains("selectedMedalImage: image medal_longshot\n  selectedMedalTitleText: text \"Longshot\"", screen);
            Assert.Contains("selectedMedalCountText: text \"x1\"", screen);
            // Counts kinds of medal earned (ids 1 and 10), not the total amount of 4.
            Assert.Contains("medalCompletionText: text \"2 / 33\"", screen);
        }

        [Fact]
        public void TheBadgesScreenOpensOnTheEquippedBadgeWithTheirImagesAndAnUnearnedOneIsAMysteryNotEquipped()
        {
            (string output, string saved) = Run("click editBadgeButton", "frames 60", "screen",
                "click badgeCategoryViews1/entryListTransform/badgeEntryPrefab(Clone)/button", "frames 5", "screen");
            // screens[0] is the output before the first dump; screens[1] and screens[2] are the
            // two screens.
            string[] screens = output.Split("--- screen");

            Assert.Contains("selectedBadgeTitleText: text \"Veteran\"\n  selectedBadgeRarityText: text \"Played 100 matches.\"", screens[1]);
            // Owned badges (1 and 2) out of the three listed.
            Assert.Contains("badgeCompletionText: text \"2 / 3\"", screens[1]);
            Assert.Contains("nameText: text \"Service\"\n    button: button\n    badgeImage: image badge_rookie\n    button: button\n" +
                "    badgeImage: image badge_veteran\n    equippedText", screens[1]);
            // A badge that is not owned shows the BadgeMissing image.
            Assert.Contains("nameText: text \"Honours\"\n    button: button\n    badgeImage: image BadgeMissing", screens[1]);
            Assert.Contains("selectedBadgeImage: image badge_veteran", screens[1]);
            Assert.Single(screens[1].Split('\n'), line => line.Contains("equippedText")); // on the equipped badge only
            Assert.Contains("selectedBadgeTitleText: text \"MYSTERY BADGE\"", screens[2]);
            // Selecting the unearned badge only shows it: the saved file still holds badge_id 2.
            Assert.Contains("\"badge_id\":2,", saved);
        }

        [Fact]
        public void CollectingACompletedChallengePaysItsGoldAndRefreshesItsEntryWhicheverEntryIsSelectedWhenTheAnswerComes()
        {
            // Online: one answer serves the login, the player's data (Sharpshooter's first level done) and the leaderboard; the collect's comes late
            using var backend = new WebServiceTests.Backend();
            // This answer serves every request except the collect. The collect's answer waits 100
            // ms, so the selection has moved to entry 2 before it arrives.
            backend.Answer(200, "{\"success\":true,\"data\":{\"auth\":{\"user_id\":7,\"user_token\":\"tok-7\"},\"current_time\":1700000000," +
                "\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"level_id\":2,\"gold\":600,\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1},\"challenges\":[{\"id\":1," +
                "\"progress_amount\":20}],\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}]," +
                "\"weapon_types\":[],\"friends\":[],\"friend_presence\":[],\"clan_member_presence\":[],\"inbox\":[],\"users\":[],\"clans\":[]}}");
            // Amounts replace values. Gold shows 675 = 600 + Sharpshooter I's reward of 75, not
            // 600 + 675.
            backend.Answer("/user/challenge/collect", 200, "{\"success\":true,\"data\":[{\"path\":\"challenges(1).last_level_collected\",\"amount\":1}," +
                "{\"path\":\"profile.gold\",\"amount\":675}]}", TimeSpan.FromMilliseconds(100));
            // Index 1 makes APISettings the first member after "{"; its trailing comma joins it to
            // FeatureSettings.
            string features = Features.Insert(1, "\"APISettings\":{\"APIURL\":\"" + backend.URL + "\",\"GameVersion\":1},");
            string[] screens = BootProgram.Run(null, features, true, "frames 60", "click guestLoginButton", "frames 600", "click MenusNavButton:Profile",
                "frames 60", "click challengesButton", "frames 60", "click challengeEntry(Clone)/selectionButton#2", "frames 5", "screen",
                "click challengeEntry(Clone)/selectionButton", "frames 5", "click collectButton", "click challengeEntry(Clone)/selectionButton#2",
                "frames 600", "screen", "quit").Output.Split("--- screen");

            // Entry 2 is selected, so the first entry's drawer with its collect button stays shut.
            Assert.DoesNotContain("collectButton", screens[1]); // Sharpshooter's drawer is closed
            Assert.Contains("goldText: text \"675\"", screens[2]);
            Assert.Contains("challengeCompletionText: text \"1 / 10\"", screens[2]);
            // Sharpshooter's first level collected, its second the one to play for
            Assert.Contains("nameText: text \"Sharpshooter I\"\n  challengeIconImage: image challenge_kills\n  rewardText: text \"75\"\n  progressSlider: slider 1.00\n  levelText", screens[2]);
            Assert.Contains("nameText: text \"Sharpshooter II\"\n  challengeIconImage: image challenge_kills\n  rewardText: text \"112\"\n  progressSlider: slider 0.50\n  nameText", screens[2]);
        }

        /// <summary>
        /// Runs the game with the player to the profile screen (offline, the guest login) on the commands; returns
        /// what it printed and the settings file it left.
        /// </summary>
        private static (string Output, string Settings) Run(params string[] commands)
        {
            // Frames for the guest login and the menus to load before the profile opens; the
            // online test gives the login 600.
            string[] start = { "frames 60", "click guestLoginButton", "frames 300", "click MenusNavButton:Profile", "frames 60" };
            return BootProgram.Run(Player, Features, false, start.Concat(commands).Append("quit").ToArray());
        }
    }
}
