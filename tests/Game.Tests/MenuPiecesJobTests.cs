using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Game.Tests.WebServiceTests;

namespace Game.Tests
{
    /// <summary>
    /// The Clan screen, the friends list and deep links, driven from the start: example/Boot, offline with the last
    /// player's data (or online with a local backend's answer, or with the backend stand-in and another player whom the
    /// test plays), the guest login, then commands as a player's (and the OS's).
    /// </summary>
    public class MenuPiecesJobTests
    {
        /// <summary>
        /// The APISettings edits Insert at index 1, just after the opening brace. The CustomGames
        /// edit replaces "}}", which occurs only at the end, so this string must keep that shape.
        /// </summary>
        private const string Features = "{\"FeatureSettings\":{\"PlayButton\":true,\"Armory\":true,\"Profile\":true,\"Clan\":true," +
            "\"Settings\":true,\"OmniMenu\":true,\"CurrencyView\":true,\"HomeValor\":true}}";

        /// <summary>
        /// Offline with no player data: a guest with no clan and no friends.
        /// </summary>
        private const string Guest = "{\"OfflineMode\":true}";

        [Fact]
        public void TheClanNavButtonOpensTheClanScreenWithTheWaysIntoAClanForAPlayerWithoutOne()
        {
            // Run returns only the last screen.
            string screen = Run(Guest, null, "click MenusNavButton:Clan", "frames 60", "screen");

            // With (?m), $ makes createButton the header's second child line and its last on that
            // line; searchButton must come first.
            Assert.Matches(@"(?m)^ClanMenu\(Clone\): ClanMenu\n  searchButton: button\n  createButton: button$", screen);
        }

        [Fact]
        public void ForAPlayerInAClanTheClanScreenShowsTheClanWithItsRoster()
        {
            // Online: one answer serves the login and the player's data, which holds the player's clan with its members
            using var backend = new Backend();
            // Owner_id 7 is the player, so Ace should show as FOUNDER and Bo, user 9, as MEMBER.
            backend.Answer(200, "{\"success\":true,\"data\":{\"auth\":{\"user_id\":7,\"user_token\":\"tok-7\"},\"current_time\":1700000000," +
                "\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"level_id\":2,\"valor\":1200,\"clan_id\":8,\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1}," +
                "\"clan\":{\"clan\":{\"clan_id\":8,\"name\":\"Hawks\",\"motto\":\"Fly high\",\"tag\":\"HWK\",\"owner_id\":7,\"member_amount\":2}," +
                "\"members\":[{\"user_id\":7,\"alias\":\"Ace\",\"valor\":1200,\"clan_id\":8},{\"user_id\":9,\"alias\":\"Bo\",\"valor\":900,\"clan_id\":8}]}," +
                "\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}],\"weapon_types\":[],\"friends\":[]," +
                "\"friend_presence\":[],\"clan_member_presence\":[],\"inbox\":[]}}");
            // Insert(1) puts APISettings inside the outer object, pointing the game at the local
            // backend.
            string features = Features.Insert(1, "\"APISettings\":{\"APIURL\":\"" + backend.URL + "\",\"GameVersion\":1},");
            // 600 frames, more than offline runs use, leave room for the login's requests.
            string output = BootProgram.Run(null, features, false, "frames 60", "click guestLoginButton", "frames 600", "click MenusNavButton:Clan",
                "frames 60", "screen", "quit").Output;
            // Only the text from the last "screen" marker on.
            string screen = output.Substring(output.LastIndexOf("--- screen"));

            Assert.Matches("ClanMenu\\(Clone\\): ClanMenu\n  placeText: text \"1\"\n.*\n  badgeImage: image badge_rookie\n  nameText: text \"Ace\"\n(.*\n){3}  roleText: text \"FOUNDER\"\n", screen);
            Assert.Matches("  placeText: text \"2\"\n.*\n  nameText: text \"Bo\"\n(.*\n){3}  roleText: text \"MEMBER\"\n  valorText: text \"900\"\n", screen);
            Assert.Contains("  nameText: text \"Hawks\"\n  mottoText: text \"Fly high\"\n  icon: image ClanTagSymbol0\n  text: text \"HWK\"\n", screen);
            // A player in a clan is offered no create.
            Assert.DoesNotContain("createButton", screen);
        }

        [Fact]
        public void APlayerWithNoClanJoinsAnOpenClanFromItsPageWhichThenFetchesTheClanAgain()
        {
            (string output, string[] paths) = RunOnline(Player(0, "\"clan\":" + Hawks(9) + ",\"members\":[" + Bo + "],\"clans\":[" + Hawks(9) + "],"),
                "click MenusNavButton:Clan", "frames 60", "click viewClanButton", "frames 60", "screen", "click joinButton", "frames 60");
            string page = output.Split("--- screen")[1];

            Assert.Contains("  mottoText: text \"Fly high\"\n  icon: image ClanTagSymbol0\n  text: text \"HWK\"\n  joinButton: button\n", page);
            Assert.DoesNotContain("leaveButton", page);
            // From the join on, exactly two requests: the join, then one fetch of the clan.
            Assert.Equal(new[] { "/clan/8/join", "/clan/8/data" }, paths.SkipWhile(path => path != "/clan/8/join"));
        }

        [Fact]
        public void AMemberSeesNoEditAndLeavesOnlyOnceTheMessageBoxIsConfirmed()
        {
            (string output, string[] paths) = RunOnline(Player(8, InHawks(9)), "click MenusNavButton:Clan", "frames 60", "click leaveButton", "frames 5",
                "click cancelButton", "frames 60", "screen", "click leaveButton", "frames 5", "click okButton", "frames 300");
            string page = output.Split("--- screen")[1];

            Assert.Contains("  text: text \"HWK\"\n  leaveButton: button\n", page);
            Assert.DoesNotContain("editButton", page);
            // The cancelled box sent nothing: one leave request in all.
            Assert.Single(paths, "/clan/leave");
        }

        [Fact]
        public void TheOwnersEditOpensTheClanEditorOnTheClanWhichOpensTheRename()
        {
            (string output, _) = RunOnline(Player(8, InHawks(7)), "click MenusNavButton:Clan", "frames 60", "click editButton", "frames 60", "screen",
                "click changeNameButton", "frames 60", "screen");
            string[] screens = output.Split("--- screen");

            Assert.Contains("  headerText: text \"EDIT CLAN\"\n  editNameText: text \"Hawks\"\n  changeNameButton: button\n  mottoText: input \"Fly high\"", screens[1]);
            Assert.Contains("ClanNameChangeMenu(Clone): ClanNameChangeMenu\n  nameInput: input \"Hawks\"", screens[2]);
        }

        [Fact]
        public void EachLeaderboardTabShowsOnlyItsOwnListAndAClansRosterGoesBackToTheLeaderboard()
        {
            string season = "\"season\":{\"id\":1,\"name\":\"Season 1\",\"start_date\":1700000000,\"end_date\":1800000000,\"previous_winners\":[]}," +
                "\"users\":[{\"rank\":1,\"valor\":1200,\"user_id\":7,\"alias\":\"Ace\",\"badge_id\":1}],";
            (string output, _) = RunOnline(Player(0, season + "\"clan\":" + Hawks(9) + ",\"members\":[" + Bo + "],\"clans\":[" + Hawks(9) + "],"),
                "click valorView/button", "frames 60", "screen", "click tabButtons1/button", "frames 10", "screen", "click tabButtons2/button",
                "frames 10", "screen", "click tabButtons1/button", "frames 10", "click viewClanButton", "frames 60", "click MenusBackButton",
                "frames 60", "screen");
            string[] screens = output.Split("--- screen");

            Assert.Contains("profileButton", screens[1]);
            // member_amount 2 shows as "2/20".
            Assert.Contains("  nameText: text \"Hawks\"\n  membersText: text \"2/20\"", screens[2]);
            Assert.DoesNotContain("profileButton", screens[2]);
            Assert.DoesNotContain("membersText", screens[3]);
            Assert.Contains("LeaderboardView(Clone): LeaderboardView", screens[4]);
            Assert.DoesNotContain("ClanRosterMenu", screens[4]);
        }

        [Fact]
        public void ADirectiveEntryOffersItsCollectOnlyOnceComplete()
        {
            // Directive 1 is completed at 5; directive 2 is active with progress 1.
            string directives = "\"directives\":[{\"id\":1,\"difficulty\":1,\"progress_amount\":5,\"completed\":true,\"is_active\":true}," +
                "{\"id\":2,\"difficulty\":2,\"progress_amount\":1,\"is_active\":true}],";
            string screen = RunOnline(Player(0, directives), "click OmniNavButton:GuidedPlay", "frames 30", "screen").Output;

            // Progress 1 of 10 kills gives a slider of 0.10; the completed one's 5 of 5 gives
            // 1.00.
            Assert.Contains("  skipButton: button\n  progressSlider: slider 0.10\n  descriptionText: text \"Kill 10 enemies with a primary weapon.\"", screen);
            Assert.Contains("  collectButton: button\n  progressSlider: slider 1.00\n  descriptionText: text \"Kill 5 enemies.\"", screen);
            // Only the complete directive has a collect button.
            Assert.Single(screen.Split('\n'), line => line.Contains("collectButton"));
            Assert.DoesNotContain("skipConfirmButton", screen);
            Assert.DoesNotContain("could not be found in the sprite atlas", BootProgram.Log);
        }

        [Fact]
        public void TheFriendsTabListsThePlayersFriendsWithTheirPresenceAndItsAddButtonOpensTheUserSearch()
        {
            // Bo is online, Cy is not
            string player = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"level_id\":2," +
                "\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1},\"friends\":[{\"user_id\":9,\"alias\":\"Bo\"},{\"user_id\":11,\"alias\":\"Cy\"}]," +
                "\"friend_presence\":[{\"user_id\":9}],\"clan_member_presence\":[],\"inbox\":[],\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}]," +
                "\"weapons\":[{\"id\":1,\"amount\":1}]}}";
            // Bo is in friend_presence, so he shows IN MENUS; Cy is absent from it and shows
            // OFFLINE.
            string screen = Run(player, null, "click OmniNavButton:Friends", "frames 60", "click FriendList/addFriendButton", "frames 5", "screen");

            Assert.Contains("  nameText: text \"Bo\"\n  background: image ClanTagBlank\n  statusText: text \"IN MENUS\"\n", screen);
            Assert.Contains("  nameText: text \"Cy\"\n  background: image ClanTagBlank\n  statusText: text \"OFFLINE\"\n", screen);
            Assert.Contains("headerText: text \"FRIENDS\"", screen);
            // The user search opens empty.
            Assert.Contains("inputField: input \"\"\nmessageText: text \"\"\nbackButton: button\nsearchButton: button\n", screen);
        }

        [Fact]
        public void AFriendsEntryOpensTheFriendsProfile()
        {
            string player = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1}," +
                "\"friends\":[{\"user_id\":9,\"alias\":\"Bo\"}],\"friend_presence\":[],\"clan_member_presence\":[],\"inbox\":[],\"bounty_slots\":[]," +
                "\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}]}}";
            string screen = Run(player, null, "click OmniNavButton:Friends", "frames 60", "click profileButton", "frames 60", "screen");

            Assert.Matches("ProfileView\\(Clone\\): ProfileView\n(.*\n){3}  nameText: text \"Bo\"\n", screen);
        }

        [Fact]
        public void TheCustomGamesInviteListListsThePlayersFriends()
        {
            // Online: one answer serves the login and the player's data, which holds a friend
            using var backend = new Backend();
            backend.Answer(200, "{\"success\":true,\"data\":{\"auth\":{\"user_id\":7,\"user_token\":\"tok-7\"},\"current_time\":1700000000," +
                "\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1},\"friends\":[{\"user_id\":9,\"alias\":\"Bo\"}]," +
                "\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}],\"weapon_types\":[]," +
                "\"friend_presence\":[{\"user_id\":9}],\"clan_member_presence\":[],\"inbox\":[]}}");
            // CustomGames is added before the final "}}" so the custom games button shows.
            string features = Features.Insert(1, "\"APISettings\":{\"APIURL\":\"" + backend.URL + "\",\"GameVersion\":1},").Replace("}}", ",\"CustomGames\":true}}");
            string output = BootProgram.Run(null, features, false, "frames 60", "click guestLoginButton", "frames 600", "click customGamesButton",
                "frames 60", "screen", "quit").Output;
            string screen = output.Substring(output.LastIndexOf("--- screen"));

            Assert.Matches("  nameText: text \"Bo\"\n(.*\n){2}  inviteButton: button\n", screen);
        }

        [Fact]
        public void AScreenLinkOpenedBeforeTheLoginOpensThatScreenOnceHomeShows()
        {
            // The link is opened before the login, yet its screen waits for Home.
            string screen = Run(Guest, "norvirio://clan", "screen");

            Assert.Matches(@"(?m)^ClanMenu\(Clone\): ClanMenu$", screen);
        }

        [Fact]
        public void TheRazerLinkOpensTheRazerPopupOnceHomeShows()
        {
            string screen = Run(Guest, "norvirio://razer", "screen");

            Assert.Contains("collectButton: button\ncancelButton: button\ncard: CardView\n  background: image BlankSprite\n  image: image BlankSprite\n  name: text \"Razer Chroma Blaster\"", screen);
        }

        [Fact]
        public void ASearchedPlayersProfileButtonOpensThatPlayersProfile()
        {
            // The one answer also holds the player found, Bo
            (string output, string[] paths) = RunOnline(Player(0, "\"user\":" + Bo + ","), "click OmniNavButton:Friends", "frames 60",
                "click FriendList/addFriendButton", "frames 5", "type inputField Bo", "click searchButton", "frames 300", "click friendEntry/profileButton",
                "frames 300", "screen");

            Assert.Contains("ProfileView(Clone): ProfileView", output.Split("--- screen")[1]);
            Assert.Contains("/user/9/data", paths);
        }

        [Fact]
        public void AfterARemoveTheRemoversFriendsListDropsTheFriendToo()
        {
            // Ann asks Bo, whom the test plays, to be friends; Bo accepts; Ann removes Bo from Bo's profile
            using var backend = new StandIn();
            // The paths take Bobby, made first, as user 1 and Ann, who logs in after him, as user
            // 2.
            JObject bo = backend.NewPlayer("bo", "Bobby");
            // The game runs on its own task, so the test can act as Bobby while it plays.
            Task<string> game = RunLive(backend, null, AsksBobby.Concat(new[] { "screen", "click profileButton", "frames 300", "click removeFriendButton",
                "frames 5", "click okButton", "frames 1000", "click OmniNavButton:Friends", "frames 60", "screen" }).ToArray());
            backend.WaitFor("POST /friend/1/add");
            backend.Post("/friend/2/request/accept", new JObject { ["auth"] = bo });
            // Result blocks until the game quits.
            string[] screens = game.Result.Split("--- screen");

            Assert.Contains("prefab(Clone): OmniMenu\n  badgeImage: image badge_rookie\n  nameText: text \"Bobby\"\n", screens[1]);
            // Bobby's entry is gone: addFriendButton now directly follows the menu's line.
            Assert.Matches("prefab\\(Clone\\): OmniMenu\n  addFriendButton: button\n  headerText: text \"FRIENDS\"\n", screens[2]);
        }

        // Ann asks Bo, whom the test plays, online, to be friends; Bo accepts, and creates a custom game on the game server (the
        // test) while Ann has his profile open: the open profile follows him to the game, with its join, and so does Ann's friends
        // list; the profile's join asks the backend for Bo's room
        [Fact]
        public void AFriendInACustomGameShowsPlayingOnTheOpenProfileAndTheFriendsListAndTheProfilesJoinJoinsTheirRoom()
        {
            using var backend = new StandIn();
            JObject bo = backend.NewPlayer("bo", "Bobby");
            using ClientWebSocket online = backend.Online(bo);
            Task<string> game = RunLive(backend, null, AsksBobby.Concat(new[] { "click profileButton", "frames 3000", "screen", "click OmniNavButton:Friends",
                "frames 60", "screen", "click ProfileView(Clone)/joinButton", "frames 600" }).ToArray());
            backend.WaitFor("POST /friend/1/add");
            backend.Post("/friend/2/request/accept", new JObject { ["auth"] = bo });
            // Once the profile has Bo's data
            backend.WaitFor("POST /user/1/data");
            // The test acts as the game server: it authenticates, admits Bobby, then opens his
            // custom room with Bobby (user 1) as host.
            JObject server = (JObject)backend.Post("/server/authenticate", new JObject { ["data"] = new JObject { ["server_key"] = "local-server-key" } })["data"];
            backend.Post("/server/users/authenticate", new JObject { ["auth"] = server, ["data"] = new JArray(new JObject { ["auth"] = bo, ["room_id"] = 0 }) });
            backend.Post("/server/rooms/create", new JObject { ["auth"] = server, ["data"] = JArray.Parse(
                "[{\"host_id\":1,\"game_mode_id\":1,\"map_id\":1,\"max_players\":4,\"is_custom\":true,\"is_private\":false}]") });
            // Ann, user 2, has joined Bobby's room through the profile's join.
            backend.WaitFor("user 2 joins room 1");
            string[] screens = game.Result.Split("--- screen");

            Assert.Contains("  nameText: text \"Bobby\"\n  background: image ClanTagBlank\n  onlineStatusText: text \"PLAYING A CUSTOM MATCH\"\n  removeFriendButton: button\n  joinButton: button\n", screens[1]);
            Assert.Contains("  nameText: text \"Bobby\"\n  background: image ClanTagBlank\n  statusText: text \"PLAYING A CUSTOM MATCH\"\n", screens[2]);
        }

        [Fact]
        public void AKickedMembersOpenClanPageOffersTheJoinAgainAndNoLeave()
        {
            // Ann joins the open clan of Bo, whom the test plays, from its page; Bo kicks Ann while the page is open
            using var backend = new StandIn();
            // Type 1 is an open clan; Ann, user 2, joins it directly.
            JObject bo = BoOwnsHawks(backend, 1);
            Task<string> game = RunLive(backend, null, "click MenusNavButton:Clan", "frames 300", "click viewClanButton", "frames 300", "click joinButton",
                "frames 3000", "screen");
            // The page fetched the clan after the join; its answer reaches the page before the kick does
            backend.WaitFor("POST /clan/1/data");
            Thread.Sleep(2000);
            // Ann's page is still open when Bobby kicks her.
            backend.Post("/clan/members/2/remove", new JObject { ["auth"] = bo });
            string page = game.Result.Split("--- screen")[1];

            Assert.Contains("  nameText: text \"Hawks\"\n  mottoText: text \"Fly high\"\n  icon: image ClanTagSymbol0\n  text: text \"HWK\"\n  joinButton: button\n", page);
            Assert.DoesNotContain("leaveButton", page);
        }

        [Fact]
        public void AKickedMembersOpenClanPageListsThemAgainOnceTheOwnerAcceptsTheirNewRequest()
        {
            // Ann asks to join the invite-only clan of Bo, whom the test plays, and Bo accepts: the Clan screen shows Ann's clan;
            // Bo kicks Ann while that page is open, Ann asks again from it, and Bo accepts again
            using var backend = new StandIn();
            // Type 2 is invite-only, so Ann sends a request instead of joining.
            JObject bo = BoOwnsHawks(backend, 2);
            // The 6000 frames before the second request cover the accept, the 3000 ms wait and the
            // kick.
            Task<string> game = RunLive(backend, null, "click MenusNavButton:Clan", "frames 300", "click viewClanButton", "frames 300", "click requestButton",
                "frames 6000", "click requestButton", "frames 3000", "screen");
            backend.WaitFor("POST /clan/1/join");
            backend.Post("/clan/members/2/accept", new JObject { ["auth"] = bo });
            // Leaves Ann's page time to show her in the clan before the kick.
            Thread.Sleep(3000);
            backend.Post("/clan/members/2/remove", new JObject { ["auth"] = bo });
            // The first join's line was already taken, so this waits for the second request.
            backend.WaitFor("POST /clan/1/join");
            backend.Post("/clan/members/2/accept", new JObject { ["auth"] = bo });
            string page = game.Result.Split("--- screen")[1];

            Assert.Contains("  nameText: text \"Ann\"\n", page);
            Assert.Contains("  nameText: text \"Hawks\"\n  mottoText: text \"Fly high\"\n  icon: image ClanTagSymbol0\n  text: text \"HWK\"\n  leaveButton: button\n", page);
        }

        [Fact]
        public void TheCollectedRazerPromotionIsTheBlastersOwnedModAndItsLinkOffersItNoMore()
        {
            using var backend = new StandIn();
            // The same link opened after the collect must offer nothing once Home shows.
            string[] screens = RunLive(backend, "norvirio://razer", "click collectButton", "frames 1000", "click MenusNavButton:Armory", "frames 60",
                "click primaryButton", "frames 60", "click editModButton", "frames 60", "screen", "link norvirio://razer", "click MenusNavButton:Home",
                "frames 300", "screen").Result.Split("--- screen");

            // Balance 1: the promotion's mod, owned once.
            Assert.Contains("    weaponModName: text \"Razer Chroma Blaster\"\n    cardView: CardView\n      background: image BlankSprite\n      image: image BlankSprite\n      name: text \"Razer Chroma Blaster\"\n    modGain: text \"\"\n    modBalance: text \"1\"\n", screens[1]);
            Assert.Contains("HomeView(Clone): HomeView", screens[2]);
            Assert.DoesNotContain("collectButton", screens[2]);
        }

        // Ann, who starts with three Blasters and ten Blaster Mk IIs, recycles the Mk IIs (150 XP each): the tenth brings the Blaster to
        // its level 3 goal (1500 XP), so that the Mk II (level 3) which she crafts from the Blasters is then equipped, its level lock gone
        [Fact]
        public void RecyclesThatBringTheBlasterToItsLevel3GoalRaiseItsLevelAndACraftedMkIIIsThenEquipped()
        {
            // WeaponIDs replaces the list whole: three of 1, ten of 2, one each of 3 and 21.
            using var backend = new StandIn("{\"Gold\":1000,\"WeaponIDs\":[1,1,1,2,2,2,2,2,2,2,2,2,2,3,21]}");
            // Ten recycles, each with 300 frames for its answer.
            string[] screens = RunLive(backend, null, new[] { "click MenusNavButton:Armory", "frames 60", "click primaryButton", "frames 60", "click editModButton",
                "frames 60", "click entryButton#2", "frames 60" }.Concat(Enumerable.Repeat(new[] { "click recycleButton", "frames 300" }, 10).SelectMany(c => c))
                .Concat(new[] { "screen", "click craftButton", "frames 600", "click equipButton", "frames 600", "screen" }).ToArray()).Result.Split("--- screen");

            // screens[1], after the tenth recycle: level 3 reached.
            Assert.Contains("xpText: text \"0/1500\"\n    levelText: text \"LVL 3\"\n", screens[1]);
            Assert.Contains("weaponModName: text \"Blaster Mk II\"\n", screens[2]);
            Assert.Contains("equipButton: button (disabled)\n      text: text \"Equipped\"\n", screens[2]);
        }

        // The game server (the test) reports Ann's round: the answer, which the server sends her with the round's stats, adds its
        // seconds to her time played, the directive's progress to her directive, complete at its amount, the kills and assists to
        // the challenges that count them (Sharpshooter was at 20), the medal to her medals (the top medal), and the Blaster's six
        // kills to the Blaster (the top weapon) and, at the Quick Play config's 100 points a kill, to its type's XP, past its level 2
        // goal (500); the Razer promotion's
        // mod, first owned, and Sharpshooter's first level, collected, count in the profile's armory (1 of 14) and challenge
        // (1 of 10) completion
        [Fact]
        public void TheRoundsAnswerAddsItsTimeAndDirectiveProgressAndTheProfileCountsTheFirstOwnedModAndTheCollectedChallengeLevel()
        {
            using var backend = new StandIn();
            Task<string> game = RunLive(backend, "norvirio://razer", "click collectButton", "frames 1000", "click MenusNavButton:Profile", "frames 60",
                "click challengesButton", "frames 60", "click challengeEntry(Clone)/selectionButton", "frames 5", "click collectButton", "frames 600",
                "click MenusNavButton:Home", "frames 60", "click MenusNavButton:Profile", "frames 600", "screen");
            // Ann (user 1 here) exists and is named before her round is reported.
            backend.WaitFor("POST /user/edit/alias");
            JObject server = (JObject)backend.Post("/server/authenticate", new JObject { ["data"] = new JObject { ["server_key"] = "local-server-key" } })["data"];
            JObject round = backend.Post("/server/users/results", new JObject { ["auth"] = server, ["data"] = JArray.Parse(
                "[{\"user_id\":1,\"playlist_id\":1,\"time_played\":95,\"directives\":[{\"id\":3,\"progress_amount\":5}],\"kills\":6,\"assists\":2,"
                + "\"medal_amounts\":[{\"id\":2,\"amount\":1}],\"weapon_kills\":[{\"id\":1,\"weapon_kills\":6}]}]") });
            string screen = game.Result.Split("--- screen")[1];

            // Compact JSON, so the Contains checks match the updates' exact order.
            string updates = round["data"][0]["inventory"].ToString(Newtonsoft.Json.Formatting.None);
            Assert.Contains("{\"path\":\"profile.total_time\",\"amount\":95}", updates);
            Assert.Contains("{\"path\":\"directives(3).progress_amount\",\"amount\":5},{\"path\":\"directives(3).completed\",\"amount\":true}", updates);
            // Sharpshooter 20 + 6 kills = 26; 2 assists; 6 kills × 100 = 600 XP, past 500, so
            // level 2.
            Assert.Contains("{\"path\":\"challenges(1).progress_amount\",\"amount\":26},{\"path\":\"challenges(2).progress_amount\",\"amount\":2},"
                + "{\"path\":\"medals(2).amount\",\"amount\":1},{\"path\":\"profile.top_medal\",\"amount\":2},{\"path\":\"weapons(1).weapon_kills\",\"amount\":6},"
                + "{\"path\":\"weapon_types(1).xp\",\"amount\":600},{\"path\":\"weapon_types(1).level_id\",\"amount\":2},{\"path\":\"profile.top_weapon\",\"amount\":1},"
                + "{\"path\":\"profile.top_weapon_kills\",\"amount\":6}", updates);
            // 1 of 10 challenges gives 10%; 1 of 14 armory items (7.1%) shows as 7%.
            Assert.Contains("challengesCompletionPercentageText: text \"10%\"", screen);
            Assert.Contains("armoryCompletionPercentageText: text \"7%\"", screen);
        }

        /// <summary>
        /// On the backend stand-in, Bobby (a new player) creates Hawks, open (1) or invite-only (2): the "auth" of Bobby's requests.
        /// </summary>
        private static JObject BoOwnsHawks(StandIn backend, int type)
        {
            JObject bo = backend.NewPlayer("bo", "Bobby");
            // Posted as Bobby, who becomes its owner.
            backend.Post("/clan/create", new JObject { ["auth"] = bo, ["data"] = new JObject { ["name"] = "Hawks", ["motto"] = "Fly high", ["tag"] = "HWK", ["type"] = type } });
            return bo;
        }

        /// <summary>
        /// User 9 in clan 8, the clan Hawks has.
        /// </summary>
        private const string Bo = "{\"user_id\":9,\"alias\":\"Bo\",\"valor\":900,\"clan_id\":8}";

        private static string Hawks(int ownerID)
        {
            // Type 1 is open; clan_id 8 matches Bo's, and Player's clanID 8 puts Ace in it.
            return "{\"clan_id\":8,\"name\":\"Hawks\",\"motto\":\"Fly high\",\"tag\":\"HWK\",\"owner_id\":" + ownerID + ",\"member_amount\":2,\"type\":1}";
        }

        /// <summary>The player's data's clan: Hawks with its members Ace (the player) and Bo.</summary>
        private static string InHawks(int ownerID)
        {
            return "\"clan\":{\"clan\":" + Hawks(ownerID) + ",\"members\":[{\"user_id\":7,\"alias\":\"Ace\",\"valor\":1200,\"clan_id\":8}," + Bo + "]},";
        }

        /// <summary>
        /// One answer for every request: the login and the player's data (Ace, user 7, in the clan given), with the
        /// fields that the clan requests read (the clan, its members, the clans found).
        /// </summary>
        private static string Player(int clanID, string clan)
        {
            // clanID 0 means no clan. The clan string is spliced in as given, so it must end with
            // a comma.
            return "{\"success\":true,\"data\":{\"auth\":{\"user_id\":7,\"user_token\":\"tok-7\"},\"current_time\":1700000000," +
                "\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"level_id\":2,\"valor\":1200,\"clan_id\":" + clanID + ",\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1}," +
                clan + "\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}],\"weapon_types\":[]," +
                "\"friends\":[],\"friend_presence\":[],\"clan_member_presence\":[],\"inbox\":[]}}";
        }

        /// <summary>
        /// Runs the game online against a local backend giving the answer, the guest login, then the commands; returns
        /// what it printed and the paths it asked the backend for.
        /// </summary>
        private static (string Output, string[] Paths) RunOnline(string answer, params string[] commands)
        {
            // Disposed only after the run, once its requests have been read.
            using var backend = new Backend();
            backend.Answer(200, answer);
            string features = Features.Insert(1, "\"APISettings\":{\"APIURL\":\"" + backend.URL + "\",\"GameVersion\":1},");
            string[] start = { "frames 60", "click guestLoginButton", "frames 600" };
            string output = BootProgram.Run(null, features, false, start.Concat(commands).Append("quit").ToArray()).Output;
            return (output, backend.Requests.Select(request => request.Path).ToArray());
        }

        /// <summary>
        /// From Home, Ann asks Bobby, found by the friends list's search, to be friends, and goes back to the list.
        /// </summary>
        private static readonly string[] AsksBobby = { "click OmniNavButton:Friends", "frames 60", "click FriendList/addFriendButton", "frames 5",
            "type inputField Bobby", "click searchButton", "frames 300", "click friendEntry/addFriendButton", "frames 3000", "click backButton", "frames 60" };

        /// <summary>
        /// Runs the game against the backend stand-in, the OS opening the link (if any) before the login: the guest login
        /// of a new player, named Ann, then the commands; what it prints, once it ends.
        /// </summary>
        private static Task<string> RunLive(StandIn backend, string link, params string[] commands)
        {
            string features = Features.Insert(1, "\"APISettings\":{\"APIURL\":\"" + backend.URL + "\",\"GameVersion\":1},");
            // The alias prompt of a new player waits in the 3000 frames after the login.
            string[] start = { "frames 60", link == null ? "" : "link " + link, "click guestLoginButton", "frames 3000", "type aliasInput Ann",
                "click confirmButton", "frames 600" };
            return Task.Run(() => BootProgram.Run(null, features, false, start.Concat(commands).Append("quit").ToArray()).Output);
        }

        /// <summary>
        /// The backend stand-in (stubs/Backend) as its own process on a free port, with its console's lines as they come;
        /// the test plays other players by posting to it as their game would.
        /// </summary>
        internal sealed class StandIn : IDisposable
        {
            private readonly Process _process;
            private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
            // A connection each request: one kept idle while the game runs may be closed by the stand-in as it is reused
            private readonly HttpClient _http = new HttpClient { DefaultRequestHeaders = { ConnectionClose = true } };

            /// <summary>
            /// The stand-in, a new account starting as its settings say with the changes given (e.g. {"Gold":1000}).
            /// </summary>
            public StandIn(string newAccount = null)
            {
                var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Backend.dll"));
                start.ArgumentList.Add("--port");
                start.ArgumentList.Add("0");
                if (newAccount != null)
                {
                    JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "BackendSettings.json")));
                    ((JObject)settings["NewAccount"]).Merge(JObject.Parse(newAccount), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    start.ArgumentList.Add("--settings");
                    start.ArgumentList.Add(Path.GetTempFileName());
                    // ArgumentList[^1] is the temp path just added.
                    File.WriteAllText(start.ArgumentList[^1], settings.ToString());
                }
                _process = Process.Start(start);
                URL = _process.StandardOutput.ReadLine().Substring("Backend listening on ".Length);
                _ = _process.StandardError.ReadToEndAsync();
                Task.Run(() =>
                {
                    for (string line; (line = _process.StandardOutput.ReadLine()) != null;)
                    {
                        _lines.Add(line);
                    }
                });
            }

            public string URL { get; }

            /// <summary>
            /// A new player (the guest account of a device) with the alias: the "auth" of its requests.
            /// </summary>
            public JObject NewPlayer(string device, string alias)
            {
                // A different device_id gives a different account.
                var data = new JObject { ["device_type"] = "Device", ["device_id"] = device, ["game_version"] = 1 };
                var auth = (JObject)Post("/account/access", new JObject { ["data"] = data })["data"]["auth"];
                Post("/user/edit/alias", new JObject { ["auth"] = auth, ["data"] = new JObject { ["alias"] = alias } });
                return auth;
            }

            /// <summary>
            /// The player online: a push socket subscribed to the player's channel, as the game's push service subscribes.
            /// </summary>
            public ClientWebSocket Online(JObject auth)
            {
                var socket = new ClientWebSocket();
                socket.ConnectAsync(new Uri(URL.Replace("http:", "ws:") + "/pusher"), CancellationToken.None).Wait();
                MenuJobTests.Send(socket, "{\"event\":\"connect\"}").Wait();
                // The socket_id from the connect reply and the player's private channel are signed
                // by the backend for the subscribe.
                var data = new JObject { ["socket_id"] = JObject.Parse(MenuJobTests.Receive(socket).Result)["data"]["socket_id"], ["channel_name"] = "private-user-" + auth["user_id"] };
                data["auth"] = Post("/user/pusher-auth", new JObject { ["auth"] = auth, ["data"] = data })["data"]["auth"];
                MenuJobTests.Send(socket, new JObject { ["event"] = "subscribe", ["data"] = new JObject { ["channel"] = data["channel_name"], ["auth"] = data["auth"] } }.ToString()).Wait();
                WaitFor("subscribed to " + data["channel_name"]);
                return socket;
            }

            public JObject Post(string path, JObject body)
            {
                var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                // Blocks for the answer; a body that is not JSON throws.
                return JObject.Parse(_http.PostAsync(URL + path, content).Result.Content.ReadAsStringAsync().Result);
            }

            /// <summary>
            /// Waits (up to a minute) for the console's line that holds the text, e.g. a request the game made.
            /// </summary>
            public void WaitFor(string text)
            {
                // Each take waits up to 60000 ms. Lines taken are gone, matched or not, so a later
                // WaitFor sees only later lines, and waits must follow the log's order.
                while (_lines.TryTake(out string line, 60000))
                {
                    if (line.Contains(text))
                    {
                        return;
                    }
                }

                // No matching line arrived within the wait.
                Assert.Fail("The backend logged no " + text);
            }

            public void Dispose()
            {
                _process.Kill();
                _process.WaitForExit();
                _http.Dispose();
            }
        }

        /// <summary>
        /// Runs the game with the player to the Home screen (offline, the guest login; the OS opening the link, if any,
        /// before it) and on the commands; returns what the last screen showed.
        /// </summary>
        private static string Run(string player, string link, params string[] commands)
        {
            // An empty command stands where no link is given.
            string[] start = { "frames 60", link == null ? "" : "link " + link, "click guestLoginButton", "frames 300" };
            string output = BootProgram.Run(player, Features, false, start.Concat(commands).Append("quit").ToArray()).Output;
            // If no screen was printed, LastIndexOf gives -1 and Substring throws.
            return output.Substring(output.LastIndexOf("--- screen"));
        }
    }
}
