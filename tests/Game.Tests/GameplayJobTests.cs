using System;
using System.Linq;
using NorviRio.Core;
using NorviRio.Data;
using Source.Game.Objects.Players.Client;
using Source.Game.UI.Scoreboard;
using Xunit;
using static Game.Tests.TestFields;

namespace Game.Tests
{
    /// <summary>
    /// The gameplay jobs as the program plays them from its start: offline, the guest login, then the play
    /// button's match against bots on the loopback server.
    /// </summary>
    [Collection("SBM scenes")]
    public class GameplayJobTests
    {
        /// <summary>
        /// The offline guest plays as Player0 in these matches. The administrator below shows as
        /// Player7, from user_id 7.
        /// </summary>
        private const string Offline = "{\"OfflineMode\":true}";

        // The offline player as an administrator
        private const string Administrator = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"avatar_id\":1," +
            "\"perk_id\":1,\"badge_id\":1,\"is_admin\":true},\"bounty_slots\":[],\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1," +
            "\"amount\":1},{\"id\":21,\"amount\":1}],\"weapon_types\":[{\"id\":1,\"is_owned\":true,\"weapon_selected\":1},{\"id\":3,\"is_owned\":true," +
            "\"weapon_selected\":21}],\"friends\":[],\"inbox\":[]}}";

        /// <summary>
        /// These commands take the guest from login into the match, and every helper below starts
        /// with them.
        /// </summary>
        private static readonly string[] ToTheMatch =
        {
            "frames 60", "click guestLoginButton", "frames 300", "click playButton", "frames 600"
        };

        // Job 42: the play button starts a match against bots; the Gameplay scene shows it, the player joins,
        // picks a loadout, and the round starts with the round state bar's clock running
        [Fact]
        public void PlayButtonStartsAnOfflineMatchThatThePlayerJoins()
        {
            // screens[0] is what was printed before the first screen. The screen before joining is
            // screens[1]; the one after the loadout pick is screens[2].
            string output = BootProgram.Run(Offline, null, false, ToTheMatch.Concat(new[]
            {
                "screen", "click JoinButtonView/pressedButton", "frames 60", "click LoadoutSlotView/slotButton", "frames 900", "screen", "quit"
            }).ToArray()).Output;

            string[] screens = output.Split("--- screen");
            Assert.Contains("(scenes: arena_foundry, Gameplay)", screens[1]);
            Assert.Contains("scoreboardHeaderView: ScoreboardHeaderView", screens[1]);
            Assert.Contains("timer: text \"SKIRMISH\"", screens[1]);
            Assert.Contains("[SERVER] Client connected", output);
            Assert.Contains("Requesting loadout: 0", output);
            Assert.Contains("[GAME MODE] Game started", output);
            Assert.Contains("HUDView: HUDView", screens[2]);
            Assert.Matches("clockText: text \"[0-9]+:[0-9]{2}\"", screens[2]);
        }

        // Job 56: the round state bar and the scoreboard header count down to the round's start (the countdown view
        // shows the last seconds, the bar "VS"), then the round's time
        [Fact]
        public void RoundStateBarCountsDownToTheRoundThenItsTime()
        {
            // screens[1] is before the loadout pick, screens[2] is 260 frames after it, in the
            // countdown, and screens[3] is 640 frames later, in the round.
            string[] screens = Joined("screen", "click LoadoutSlotView/slotButton", "frames 260", "screen", "frames 640", "screen");
            Assert.Matches("clockText: text \"0:(0[0-9]|10)\"", screens[1]);
            Assert.Contains("timer: text \"STARTING\"", screens[1]);
            Assert.Contains("statusText: text \"VS\"", screens[1]);
            Assert.Matches("timerText: text \"[1-5]\"", screens[2]);
            Assert.Contains("statusText: text \"YOU'RE TIED\"", screens[3]);
            // The header's timer must read the same clock as the bar.
            string clock = System.Text.RegularExpressions.Regex.Match(screens[3], "clockText: text \"([0-9]+:[0-9]{2})\"").Groups[1].Value;
            Assert.StartsWith("7:", clock);
            Assert.Contains($"timer: text \"{clock}\"", screens[3]);
        }

        // Free for all: the round state bar shows the player's kill score against the best other player's (the bots'
        // kills), and the standing (its turn comes every 12 seconds) while a bot leads, and the round's end panel the defeat with
        // the same scores. Four more bots (an administrator's cheat line, offline) fight each other too, so that kills come soon
        [Fact]
        public void RoundStateBarShowsTheBotsKillsAgainstThePlayersInFreeForAll()
        {
            // The chat closes after the cheat line, so each later chat command opens it first.
            string[] screens = AsAdministrator(false, "/sv_add_bot 4", "frames 5000", "screen", "frames 800", "screen", "click chatButton", "frames 10",
                "type inputField /sv_end_game", "frames 30", "screen");
            // The bar's scores print two spaces in, one under the other. The end panel's scores
            // print unindented, in the last screen.
            Assert.Matches("friendlyScore: text \"0\"\n  enemyScore: text \"[1-9][0-9]*\"", screens[1]);
            Assert.Matches("friendlyScore: text \"0\"\n  enemyScore: text \"[1-9][0-9]*\"\n  statusText: text \"YOU'RE LOSING\"", screens[2]);
            Assert.Matches("\nfriendlyScore: text \"0\"\nenemyScore: text \"[1-9][0-9]*\"\nmodeText: text \"\"\nresultText: text \"DEFEAT\"", screens[3]);
        }

        // Players who leave count no more: once the bots (the leader among them) have left, the bar and the round's end panel
        // show no kills but the player's
        [Fact]
        public void BotsWhoLeftCountNoMoreOnTheBarOrTheEndPanel()
        {
            // After the removal the chat is clicked once more, to close it before the next screen.
            string[] screens = AsAdministrator(false, "/sv_add_bot 4", "frames 5000", "screen", "click chatButton", "frames 10",
                "type inputField /sv_remove_bot 100", "frames 30", "click chatButton", "frames 30", "screen", "click chatButton", "frames 10",
                "type inputField /sv_end_game", "frames 30", "screen");
            Assert.Matches("friendlyScore: text \"0\"\n  enemyScore: text \"[1-9][0-9]*\"", screens[1]);
            Assert.Matches("friendlyScore: text \"0\"\n  enemyScore: text \"0\"", screens[2]);
            // With every score at 0, the round ends in a draw.
            Assert.Matches("\nfriendlyScore: text \"0\"\nenemyScore: text \"0\"\nmodeText: text \"\"\nresultText: text \"DRAW\"", screens[3]);
        }

        // A player who joins a room whose first player came before (a bot that the administrator adds, player 0) takes
        // that player's loadouts for no one's: the player joins, picks a loadout and plays beside the bot, with no exception
        [Fact]
        public void APlayerWhoJoinsAfterTheRoomsFirstPlayerPicksALoadoutAndPlays()
        {
            // Logged exceptions fail this run. Two pawn views mean the player's pawn and the
            // bot's.
            string[] screens = BootProgram.Run(Administrator, null, true, ToTheMatch.Concat(new[] { "click chatButton", "frames 10",
                "type inputField /sv_add_bot 1", "frames 300", "click chatButton", "frames 30", "click JoinButtonView/pressedButton", "frames 60",
                "click LoadoutSlotView/slotButton", "frames 900", "screen" }).ToArray()).Output.Split("--- screen");
            Assert.Equal(2, screens[1].Split("PawnView(Clone): PawnView").Length - 1);
            Assert.DoesNotContain("LoadoutSlotView", screens[1]);
            Assert.Contains("camera following PawnFacade(Clone)", screens[1]);
        }

        // A death by the world (no instigator) gives no points but a suicide, which lowers the kill score that the bar shows:
        // the player's scoreboard row, which the bar's scores follow, hears of it from the snapshot as it does of points
        [Fact]
        public void ASuicideThatGivesNoPointsStillReachesThePlayersScoreboardRow()
        {
            // The bot and facade are built by hand, outside any match, and their counters are set
            // directly.
            var bot = new BotPlayerController();
            var facade = new UnityEngine.GameObject("PlayerFacade").AddComponent<PlayerFacade>();
            facade.SetEntity(bot);
            SetField(bot, "_kills", 3);
            SetField(bot, "_score", 300);
            // This first snapshot, taken before the row subscribes, sets the starting values, so
            // they raise no event.
            facade.OnPreSnapshotReceived(null, null);
            facade.OnSnapshotReceived();
            var row = new ScoreboardPlayerBinding(facade, null, false, false);
            row.SetStatRefresh(true);
            var kills = new System.Collections.Generic.List<int>();
            // Only the kill scores of changes after this point are recorded.
            row.ScoreChanged += (binding, score) => kills.Add(binding.Player.KillScore);

            SetField(bot, "_suicides", 1);
            // Kills and score stay at 3 and 300. Only the suicide changes, and the kill score
            // drops to 3 - 1 = 2.
            facade.OnPreSnapshotReceived(new PlayerControllerNetState { Kills = 3, Score = 300 }, null);
            facade.OnSnapshotReceived();

            Assert.Equal(new[] { 2 }, kills);
            // The facade is destroyed so it does not outlive the test in the shared scenes.
            UnityEngine.Object.Destroy(facade.gameObject);
        }

        // A death while jetpacking (forced by the administrator's cheat line, offline, in a fight of five bots) explodes the
        // pawn's ragdoll with its jetpack, with no exception
        [Fact]
        public void AJetpackDeathExplodesThePawnWithNoException()
        {
            // There are no asserts. The run passes only if the program exits with 0 and logs no
            // exception.
            AsAdministrator(true, "/sv_add_bot 4", "frames 600", "click chatButton", "frames 10", "type inputField /sv_force_jetpackdeath", "frames 30",
                "click chatButton", "frames 3000");
        }

        // The debug menu's ForceBounty (offline, an administrator) gives the player the bot as its bounty target: the notice,
        // the bounty's countdown on the HUD and the bounty over the bot's pawn
        [Fact]
        public void TheDebugMenusForceBountyShowsTheBountyAndItsTargetsIndicator()
        {
            // screens[1] is the single screen printed after the menu item.
            string[] screens = Debugging("ForceBounty", "screen");
            Assert.Contains("text: text \"BOUNTY <color=#00FF00FF>ACTIVE</color>\"", screens[1]);
            Assert.Contains("counterText: text \"0:59\"", screens[1]);
            Assert.Contains("PawnView(Clone): PawnView\n    effectAnimator: animator Bounty\n  aliasNamePrefab(Clone): text \"Bot 1\"", screens[1]);
        }

        // The debug menu's Die kills the player's pawn: the kill log's suicide, the score it costs and the scoreboard's death,
        // the camera off the pawn
        [Fact]
        public void TheDebugMenusDieKillsThePlayersPawn()
        {
            string screen = Debugging("Die", "frames 60", "click scoreboardButton", "frames 10", "screen")[1];
            Assert.Contains("victimName: text \"Player7\"", screen);
            Assert.Contains("name: text \"Player7\"\n    score: text \"0\"\n    kills: text \"0\"\n    deaths: text \"1\"", screen);
            Assert.Contains("description: text \"Suicide\"", screen);
            Assert.Contains("friendlyScore: text \"-1\"", screen);
            Assert.DoesNotContain("camera following PawnFacade", screen);
        }

        // A Give button of a weapon in the catalog puts it in the pawn's hands (the Scattergun: its pellets, seen a frame
        // after the shot, before one meets a wall near the spawn; a quarter of its ammo a shot); one that the catalog lacks
        // (Locust, 17) is warned about
        [Fact]
        public void TheDebugMenusGiveButtonsGiveTheCatalogsWeaponAndWarnOfAnother()
        {
            string[] screens = Debugging("GiveIronbark", "GiveLocust", "frames 60", "key Mouse0", "frames 1", "screen", "frames 9", "screen");
            // Log holds the standard error of the last run, so it can be read after Run returns.
            Assert.Contains("[Warning] Could not find weapon ID: 17", BootProgram.Log);
            // A quarter of the ammo per shot leaves the fill at 0.75 after one shot.
            Assert.Contains("fill 0.75 fillSelectedSprite", screens[2]);
            // Split gives one more part than there are matches, so more than 6 parts means at
            // least 6 projectiles.
            Assert.True(screens[1].Split("ProjectileFacade(Clone)(Clone)").Length > 6);
        }

        // A perk button of a perk in the catalog changes the perk used next, and Max Perk Charge makes it ready: the perk
        // button deploys the sentry; a perk that the catalog lacks (RocketDrone, 7) is warned about
        [Fact]
        public void TheDebugMenusPerkAndMaxPerkChargeMakeTheChosenPerkReady()
        {
            string[] screens = Debugging("SentryMachineGunPerk", "RocketDronePerk", "MaxPerkCharge", "click perkButton", "frames 60", "screen");
            Assert.Contains("[Warning] Could not find perk ID: 7", BootProgram.Log);
            Assert.Contains("RobotFacade(Clone): NeonRobotFacade", screens[1]);
        }

        // Job 62: the loadout choice shows the player's loadouts' weapons, and a slot picks the loadout to spawn with
        [Fact]
        public void LoadoutChoiceShowsTheLoadoutsAndPicksOne()
        {
            string[] screens = Joined("screen", "click LoadoutSlotView/slotButton", "frames 120", "quit");
            // Split's length less one counts the slot views.
            Assert.Equal(3, screens[1].Split("LoadoutSlotView: LoadoutSlotView").Length - 1);
            Assert.Contains("weaponFamilyName: text \"Blaster\"", screens[1]);
            Assert.Contains("weaponFamilyName: text \"Grenade Launcher\"", screens[1]);
            Assert.Contains("Requesting loadout: 0", screens[^1]);
        }

        // Jobs 61 and 65: the in-game menu's scoreboard button opens the menu (back and quit), the scoreboard's
        // header names the mode and the map of the playlist
        [Fact]
        public void InGameMenuOpensOnTheScoreboard()
        {
            // The back button is absent before the click. After it, the menu shows the button
            // along with the mode and the map.
            string[] screens = Joined("screen", "click scoreboardButton", "frames 60", "screen");
            Assert.Contains("scoreboardButton: button", screens[1]);
            Assert.DoesNotContain("gameBackButton: button", screens[1]);
            Assert.Contains("gameBackButton: button", screens[2]);
            Assert.Contains("gameMode: text \"FREE FOR ALL\"", screens[2]);
            Assert.Contains("map: text \"Foundry\"", screens[2]);
        }

        // Entity facades: a player facade for the player and the bot, listing them on the scoreboard with their scores
        [Fact]
        public void PlayerFacadesListThePlayerAndTheBotOnTheScoreboard()
        {
            string[] screens = Joined("click LoadoutSlotView/slotButton", "frames 120", "click scoreboardButton", "frames 10", "screen");
            // The two facades are the player's and the bot's.
            Assert.Equal(2, screens[1].Split("PlayerFacade(Clone): PlayerFacade").Length - 1);
            Assert.Matches("name: text \"Player0\"\n *score: text \"[0-9]+\"", screens[1]);
            Assert.Matches("name: text \"Bot 1\"\n *score: text \"[0-9]+\"", screens[1]);
        }

        // In-match chat: an emoji and a typed line show in the chat under the sender's name
        [Fact]
        public void ChatShowsAnEmojiAndATypedLineUnderTheSendersName()
        {
            string[] screens = Joined("click emojiButton", "frames 10", "click happyFaceButton", "frames 60", "click chatButton", "frames 10",
                "type inputField hello there", "frames 30", "click chatButton", "frames 10", "screen");
            // Only the start of the emoji line is fixed; the sprite's name follows it.
            Assert.Contains("chatText: text \"Player0: <sprite name=", screens[1]);
            Assert.Contains("chatText: text \"Player0: hello there\"", screens[1]);
        }

        // The lobby's chat: once the round is over, a line sent from it shows there under the sender's name, the chat closed
        [Fact]
        public void ALineSentFromTheLobbysChatShowsThere()
        {
            string screen = AsAdministrator(true, "/sv_end_game", "frames 600", "click chatButton", "frames 10", "type inputField hello from the lobby",
                "frames 300", "screen")[^1];
            Assert.Contains("LobbyView(Clone): LobbyView", screen);
            Assert.Contains("chatText: text \"Player7: hello from the lobby\"", screen);
        }

        // The pawn as the player sees it: once it spawns, both pawns' views, the HUD's weapon buttons and health, the
        // camera on the local pawn, the loadout choice gone; the fire key drains the primary's ammo with a projectile;
        // the switch key selects the other weapon
        [Fact]
        public void SpawnedPawnShowsItsHudFiresAndSwitchesWeapons()
        {
            string[] screens = Joined("click LoadoutSlotView/slotButton", "frames 900", "screen", "key Mouse0", "frames 10", "screen",
                "key Q", "frames 30", "screen");
            // screens[0] holds all output before the first screen, including the spawn.
            Assert.DoesNotContain("[Exception]", screens[0]);
            Assert.DoesNotContain("Unable to load bundle! AssetBundle: perks", screens[0]);
            Assert.Equal(2, screens[1].Split("PawnView(Clone): PawnView").Length - 1);
            // After the spawn, the HUD's first weapon button is the selected one.
            Assert.Contains("HUDView: HUDView\n  pressedButton: button\n  fillImage: image fillSelectedSprite\n  weaponImage: image BlankSprite\n  pressedButton: button", screens[1]);
            Assert.Contains("HealthHudView: HealthHudView", screens[1]);
            Assert.Contains("AmmoCircle", screens[1]);
            Assert.Contains("camera following PawnFacade(Clone)", screens[1]);
            Assert.DoesNotContain("LoadoutSlotView", screens[1]);
            // One shot leaves the primary's fill between 0.90 and 0.99.
            Assert.Matches("fill 0\\.9[0-9] fillSelectedSprite", screens[2]);
            Assert.Contains("ProjectileFacade", screens[2]);
            // After Q, the first button's fill is unselected, and the selected fill comes two
            // lines later, on the other button.
            Assert.Matches("fill [0-9.]+ fillUnselectedSprite\n(.*\n){2}  fillImage: image fillSelectedSprite", screens[3]);
        }

        // The desktop keys: each press of the move-right key moves the pawn, whichever frame the client's 30 Hz tick, which
        // reads the keys, comes in (the presses after one frame more come in the other)
        [Fact]
        public void EachPressOfTheMoveRightKeyMovesThePawn()
        {
            // Each batch is five presses, then 60 frames and a screen.
            string[] presses = Enumerable.Repeat("key D", 5).Append("frames 60").Append("screen").ToArray();
            // The single frame between the batches shifts the second batch's presses against the
            // client's tick.
            string[] screens = Joined(new[] { "click LoadoutSlotView/slotButton", "frames 900", "screen" }.Concat(presses).Append("frames 1")
                .Concat(presses).ToArray());
            // screens[1] is taken after the spawn. Each batch must move the pawn more than 0.5
            // units right.
            Assert.True(PawnX(screens[2]) > PawnX(screens[1]) + 0.5f);
            Assert.True(PawnX(screens[3]) > PawnX(screens[2]) + 0.5f);
        }

        // Job 67 on a phone: its input device's left joystick, under a finger dragged to the right, moves the pawn right
        // and fires nothing; a finger dragged on the right joystick aims and, lifted, fires
        [Fact]
        public void OnAPhoneTheLeftJoystickMovesThePawnAndTheRightOneFires()
        {
            // The run is started as Android, and logged exceptions fail it. screens[1] follows the
            // spawn, [2] the left drag and [3] the right drag.
            string[] screens = Joined(new[] { "--platform", "Android" }, "click LoadoutSlotView/slotButton", "frames 900", "screen",
                "touch down 0 400 300", "touch move 0 650 300", "frames 20", "touch up 0", "frames 10", "screen",
                "touch down 1 1400 300", "touch move 1 1500 400", "frames 20", "touch up 1", "frames 5", "screen");
            Assert.True(PawnX(screens[2]) > PawnX(screens[1]) + 1f);
            Assert.DoesNotMatch("fill [0-9.]+ fillSelectedSprite", screens[2]);
            Assert.Matches("fill 0\\.[0-9]+ fillSelectedSprite", screens[3]);
        }

        // Job 67 with a gamepad: once connected, its left stick moves the pawn left and its fire trigger fires
        [Fact]
        public void APadsLeftStickMovesThePawnAndItsTriggerFires()
        {
            // An empty options array still picks this overload, so logged exceptions fail this
            // run.
            string[] screens = Joined(new string[0], "click LoadoutSlotView/slotButton", "frames 900", "pad connect", "frames 60", "screen",
                "pad stick left -1 0", "frames 20", "pad stick left 0 0", "screen", "pad trigger right 1", "frames 10", "pad trigger right 0", "frames 5", "screen");
            // A full left push held for 20 frames must move the pawn more than a unit left.
            Assert.True(PawnX(screens[2]) < PawnX(screens[1]) - 1f);
            Assert.Matches("fill 0\\.[0-9]+ fillSelectedSprite", screens[3]);
        }

        // The player's kills as the awards show them: the administrator's pad sweeps the floor, firing, through four still
        // bots (god mode, quad damage), the screen printed every 25 frames
        private static readonly Lazy<string> Kills = new Lazy<string>(() => string.Join("", AsAdministrator(false, "/sv_add_bot 3",
            new[] { "frames 60", "type inputField /sv_bot_difficulty still", "frames 30", "click chatButton", "frames 10", "type inputField /sv_god 0 true",
                "frames 30", "click chatButton", "frames 10", "type inputField /sv_quad_dmg 0 true", "frames 300", "pad connect", "frames 10",
                "pad trigger right 1" }.Concat(Enumerable.Range(0, 8).SelectMany(sweep => new[] { $"pad stick right {1 - sweep % 2 * 2} 0", $"pad stick left {1 - sweep % 2 * 2} 0" }
                .Concat(Enumerable.Repeat(new[] { "frames 25", "screen" }, 12).SelectMany(c => c))))
                .Concat(new[] { "click chatButton", "frames 10", "type inputField /sv_end_game", "frames 30", "screen" }).ToArray())));

        // A kill by the player shows the victim's name (the regular kill the server gives), not "Invalid"
        [Fact]
        public void APlayersKillShowsKilledAndTheVictimsName()
        {
            // Kills runs the program once, on first use, and four tests share its screens joined
            // into one string. The stick value 1 - sweep % 2 * 2 alternates: sweep 0 gives 1
            // (right), sweep 1 gives 1 - 2 = -1 (left). That makes 8 sweeps of 12 screens, 25
            // frames apart.
            Assert.Matches("description: text \"Killed Bot [1-4]\"", Kills.Value);
            Assert.DoesNotContain("\"Invalid\"", Kills.Value);
        }

        // Kills in a row count up: the third shows its multiplier, and the medals name the Double and the Triple Kill
        [Fact]
        public void KillsInARowShowTheMultiplierAndTheDoubleAndTripleKillMedals()
        {
            // Because the screens are searched as one string, these texts may come from any sweep.
            Assert.Contains("killMultiplier: text \"3\"", Kills.Value);
            Assert.Contains("title: text \"Double Kill\"", Kills.Value);
            Assert.Contains("title: text \"Triple Kill\"", Kills.Value);
        }

        // A free-for-all round won ends on VICTORY, with the player's score against the best other's (the still bots': none)
        [Fact]
        public void AFreeForAllRoundWonEndsOnVictoryWithThePlayersScoreAgainstTheBestOthers()
        {
            // The unindented end panel lines come from the last screen, after /sv_end_game.
            Assert.Matches("\nfriendlyScore: text \"[1-9][0-9]*\"\nenemyScore: text \"0\"\nmodeText: text \"\"\nresultText: text \"VICTORY\"", Kills.Value);
        }

        // The score popup counts up to the awards' score while they show
        [Fact]
        public void TheScorePopupShowsTheAwardsScore()
        {
            Assert.Matches("\ntext: text \"[1-9][0-9]*\"\n", Kills.Value);
        }

        // In a team round (the map vote's second candidate: team deathmatch or the nuke), a pickup out of the camera's view has
        // an edge indicator at the screen's border (the screen rect's edge, 8.89 x 5, less the indicator's offset, 1.5), and
        // those in view (the view is 28 of the arena's 42 units wide; the pickups lie along the floor) have none: the player
        // walks to the right wall, so that the left's health pickup, where no pawn spawns (a still bot spawned on a pickup
        // takes it), is out of view
        [Fact]
        public void APickupOutOfViewInATeamRoundHasAnEdgeIndicatorAtTheBorderAndThoseInViewNone()
        {
            // MapVoteButton:1 is the vote's second button. The pad's left stick, held right, walks
            // the player to the right wall.
            string screen = AsAdministrator(false, "/sv_end_game", "frames 600", "click MapVoteButton:1/button", "frames 2700",
                "click JoinButtonView/pressedButton", "frames 60", "click LoadoutSlotView/slotButton", "pad connect", "pad stick left 1 0", "frames 1500",
                "screen")[^1];

            Assert.Matches("gameMode: text \"(TEAM DEATHMATCH|THE NUKE)\"", screen);
            var indicators = System.Text.RegularExpressions.Regex.Matches(screen, "edge indicator at \\((-?[0-9.]+), (-?[0-9.]+)\\)");
            Assert.NotEmpty(indicators);
            // 8.89 - 1.5 = 7.39 and 5 - 1.5 = 3.50. Each indicator lies on a side (|x|) or on the
            // top or bottom (|y|); TrimStart drops the sign.
            Assert.All(indicators, i => Assert.True(i.Groups[1].Value.TrimStart('-') == "7.39" || i.Groups[2].Value.TrimStart('-') == "3.50", i.Value));
            // There must be fewer indicators than pickups, so at least one pickup in view has
            // none.
            Assert.True(indicators.Count < screen.Split("PickupFacade(Clone)").Length - 1, screen);
        }

        /// <summary>
        /// Where the pawn that the camera follows is in the world (x).
        /// </summary>
        private static float PawnX(string screen)
        {
            // If no camera line follows a pawn, the group is empty and float.Parse throws.
            string x = System.Text.RegularExpressions.Regex.Match(screen, "camera following PawnFacade\\(Clone\\) at \\((-?[0-9.]+),").Groups[1].Value;
            // Invariant culture lets the printed "." parse on any locale.
            return float.Parse(x, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The screens (and what the program printed before the first, at 0) after joining the match and the
        /// commands.
        /// </summary>
        /// <summary>
        /// The offline player, an administrator, joins the match and sends the cheat line in the chat, then the commands;
        /// the screens.
        /// </summary>
        private static string[] AsAdministrator(bool noLoggedExceptions, string cheat, params string[] commands)
        {
            // The cheat line is sent 300 frames after the loadout pick, and the chat is closed
            // again after it.
            return BootProgram.Run(Administrator, null, noLoggedExceptions, ToTheMatch.Concat(new[] { "click JoinButtonView/pressedButton", "frames 60",
                "click LoadoutSlotView/slotButton", "frames 300", "click chatButton", "frames 10", "type inputField " + cheat, "frames 30",
                "click chatButton" }).Concat(commands).ToArray()).Output.Split("--- screen");
        }

        // In a match as an administrator: each debug menu item named (capitalized; the others are commands) run from the debug menu
        private static string[] Debugging(params string[] items)
        {
            // A capitalized item opens the debug menu with BackQuote, searches for the item,
            // clicks it and closes the menu. Other items pass through as commands. An empty item
            // throws, since item[0] does not exist.
            string[] commands = items.SelectMany(item => !char.IsUpper(item[0]) ? new[] { item } : new[] { "key BackQuote", "frames 10",
                "type searchInput " + item, "frames 10", "click debugMenuItem(Clone)/button", "frames 30", "key BackQuote", "frames 10" }).ToArray();
            // Logged exceptions always fail these runs.
            return BootProgram.Run(Administrator, null, true, ToTheMatch.Concat(new[] { "click JoinButtonView/pressedButton", "frames 60",
                "click LoadoutSlotView/slotButton", "frames 900" }).Concat(commands).ToArray()).Output.Split("--- screen");
        }

        /// <summary>
        /// These runs play as the offline guest, Player0, and logged exceptions do not fail them.
        /// </summary>
        private static string[] Joined(params string[] commands)
        {
            return BootProgram.Run(Offline, null, false, ToTheMatch
                .Concat(new[] { "click JoinButtonView/pressedButton", "frames 60" }).Concat(commands).ToArray()).Output.Split("--- screen");
        }

        /// <summary>As above, the program started with the options, and it logs no exception.</summary>
        private static string[] Joined(string[] options, params string[] commands)
        {
            return BootProgram.RunWith(options, Offline, null, true, ToTheMatch
                .Concat(new[] { "click JoinButtonView/pressedButton", "frames 60" }).Concat(commands).ToArray()).Output.Split("--- screen");
        }
    }
}
