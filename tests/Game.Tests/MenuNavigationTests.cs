/*
 * Drives the game headless through BootProgram and checks what its menus print. Run builds each
 * session: it puts a fixed start (60 frames, a click on guestLoginButton, 300 frames) before the
 * test's commands, adds a final "quit", and passes the Features build and a settings JSON in which
 * OfflineMode is set. It returns the printed output and the settings file the game left. Screens
 * uses Run with minimal offline settings and splits the output on "--- screen" markers. Tests
 * assert on those screen dumps, on BootProgram.Log, and on the saved settings JSON.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The menus driven from the start: example/Boot, offline, the guest login, then clicks as a player's.
    /// </summary>
    public class MenuNavigationTests
    {
        /// <summary>
        /// A build with the menus' features on (the nav bar's buttons show only for the features a build has).
        /// </summary>
        private const string Features = "{\"FeatureSettings\":{\"PlayButton\":true,\"HomeNavigation\":true,\"Armory\":true," +
            "\"Store\":true,\"Profile\":true,\"Clan\":true,\"Settings\":true,\"OmniMenu\":true,\"CurrencyView\":true,\"HomeValor\":true}}";

        [Fact]
        public void TheNavBarScrollsToTheArmoryAPushedScreenGoesBackToIt()
        {
            // Each "screen" command adds one dump, so screens[0] is the Armory, screens[1] the
            // perk screen opened from the perk card, and screens[2] the view after the back
            // button.
            string[] screens = Screens("click MenusNavButton:Armory", "frames 60", "screen",
                "click perkParent/perkFlightSuitPrefab(Clone)/button", "frames 60", "screen",
                "click MenusBackButton", "frames 60", "screen");

            Assert.Contains("LoadoutSelection(Clone): LoadoutSelection", screens[0]);
            // The Armory must replace the home view in the dump, not sit on top of it.
            Assert.DoesNotContain("HomeView", screens[0]);
            Assert.Contains("PerkSelection(Clone): PerkSelection", screens[1]);
            // A pushed screen must hide the one beneath it, so LoadoutSelection must not appear
            // while PerkSelection is open.
            Assert.DoesNotContain("LoadoutSelection", screens[1]);
            Assert.Contains("LoadoutSelection(Clone): LoadoutSelection", screens[2]);
            Assert.DoesNotContain("PerkSelection", screens[2]);
        }

        [Fact]
        public void EachBackPressGoesBackOneScreen()
        {
            // Only two dumps are taken, both after back presses. The path goes Armory, weapon
            // list, mod screen, so screens[0] follows the first back and screens[1] the second.
            string[] screens = Screens("click MenusNavButton:Armory", "frames 60", "click LoadoutSlotView/primaryButton", "frames 60",
                "click weaponEntryPrefab(Clone)/unlockedLayout/editModButton", "frames 60", "click MenusBackButton", "frames 60", "screen",
                "click MenusBackButton", "frames 60", "screen");

            Assert.Contains("WeaponSelection(Clone): WeaponSelection", screens[0]);
            Assert.DoesNotContain("ModSelection", screens[0]);
            Assert.Contains("LoadoutSelection(Clone): LoadoutSelection", screens[1]);
            Assert.DoesNotContain("WeaponSelection", screens[1]);
            // The second back ends on the Armory's first screen, and the log must show that no
            // back press tried to go below the root.
            Assert.DoesNotContain("Trying to pop the root menu", BootProgram.Log);
        }

        [Fact]
        public void TheArmoryAndTheStoreFindTheArtOfTheirSuitsAndItems()
        {
            // Nothing printed is inspected; the 300 frames give the Store time to load its items
            // before the log is checked.
            Screens("click MenusNavButton:Armory", "frames 60", "click flightSuitParent/perkFlightSuitPrefab(Clone)/button", "frames 60",
                "click MenusNavButton:Store", "frames 300");

            // Any art lookup that failed, for the suit screen or the Store, would show up in the
            // log under this text.
            Assert.DoesNotContain("Unable to load", BootProgram.Log);
        }

        [Fact]
        public void TheHomeScreenShowsTheVersionAndValorAndItsQuitButtonEndsTheGameOnceConfirmed()
        {
            // Three dumps are requested, but confirming the quit ends the game before the last
            // "screen" runs.
            string[] screens = Screens("screen", "click quitGameButton", "frames 5", "screen", "click okButton", "frames 5", "screen");

            // The lazy "(.*\n)*?" skips lines between the HomeView header and versionText. The
            // two-space and four-space indents require valor to be a direct child of valorView,
            // listed right after versionText.
            Assert.Matches("HomeView\\(Clone\\): HomeView\\n(.*\\n)*?  versionText: text \"1.0\"\\n  valorView: ValorView\\n    valor: text \"1000\"", screens[0]);
            Assert.Contains("titleText: text \"QUIT GAME\"", screens[1]);
            Assert.Contains("okButtonText: text \"CONFIRM\"", screens[1]);
            // A third dump would mean the game kept running after the confirmation.
            Assert.Equal(2, screens.Length); // the game ended at the confirmation: nothing ran the last screen
        }

        [Fact]
        public void TheTopBarsShowTheLastPlayersCurrenciesAndTheCozyBarTheConnectionToAMatch()
        {
            // The last player has known currencies (valor 1250, gold 1500, paragon 25) so the top
            // bars can be matched against them.
            string settings = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"level_id\":4," +
                "\"valor\":1250,\"gold\":1500,\"paragon\":25,\"badge_id\":1,\"avatar_id\":1,\"perk_id\":1}," +
                "\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1},{\"id\":21,\"amount\":1}],\"friends\":[],\"inbox\":[]}}";
            // The output is split without Skip, so screens[0] is the text before the first dump,
            // screens[1] is home, and screens[2] comes after Play.
            string[] screens = Run(settings, "screen", "click playButton", "frames 20", "screen").Output.Split("--- screen");

            // paragonText must come right before goldText inside currencyView, at the same indent.
            Assert.Contains("currencyView: CurrencyView\n  paragonText: text \"25\"\n  goldText: text \"1500\"", screens[1]);
            Assert.Contains("valor: text \"1250\"", screens[1]);
            // Before Play, the cozy bar has no title line; after Play it reads CONNECTING... .
            Assert.DoesNotContain("CozyBarView\n  titleText", screens[1]);
            Assert.Contains("CozyBarView\n  titleText: text \"CONNECTING...\"", screens[2]);
        }

        [Fact]
        public void AWeaponEquippedForALoadoutSlotShowsInTheArmoryAndIsKeptWithThePlayer()
        {
            // The player owns weapons 1 and 3, the loadout's primary is 1, and each weapon type
            // records which weapon it has selected.
            string settings = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"level_id\":2,\"badge_id\":1,\"avatar_id\":1," +
                "\"perk_id\":1},\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1},{\"id\":3," +
                "\"amount\":1}],\"weapon_types\":[{\"id\":1,\"is_owned\":true,\"weapon_selected\":1},{\"id\":2,\"is_owned\":true,\"weapon_selected\":3}],\"friends\":[],\"inbox\":[]}}";
            (string output, string saved) = Run(settings, "click MenusNavButton:Armory", "frames 60", "screen", "click LoadoutSlotView/primaryButton",
                "frames 60", "screen", "click weaponEntryPrefab(Clone)/unlockedLayout/equipButton", "frames 60", "screen", "click MenusBackButton", "frames 60", "screen");
            // screens[0] is the text before the first dump; screens[1] to screens[4] are the four
            // dumps in command order.
            string[] screens = output.Split("--- screen");
            // This matches a disabled equipButton and the nearest following "  name" line. The
            // lookahead stops the match at the next equipButton, so the name must belong to the
            // same entry as the disabled button.
            string equipped = "equipButton: button \\(disabled\\)\\n((?!equipButton).*\\n)*?  name: text ";

            // From primaryButton, "(.*\n){5}" skips five lines to the slot's eight-space name
            // line, which must show Blaster for primary_id 1.
            Assert.Matches("LoadoutSlotView: LoadoutSlotView\\n.*\\n    primaryButton: button\\n(.*\\n){5}        name: text \"Blaster\"", screens[1]);
            Assert.Contains("WeaponSelection(Clone): WeaponSelection", screens[2]);
            Assert.Matches(equipped + "\"Blaster\"", screens[2]);
            // After weaponName, the lookahead keeps the match from running into another weaponName
            // block before the two inventory lines, which must come in this order.
            Assert.Matches("weaponName: text \"Blaster\"\n((?!weaponName).*\n)*inventoryItems0: text \"1/1\"\ninventoryItems1: text \"0/2\"", screens[2]);
            // Before the equip click, Scattergun must not be the entry shown as equipped.
            Assert.DoesNotMatch(equipped + "\"Scattergun\"", screens[2]);
            // After the equip click, Scattergun's entry carries the disabled equip button.
            Assert.Matches(equipped + "\"Scattergun\"", screens[3]);
            // Back in the Armory, the primary slot now shows Scattergun.
            Assert.Matches("LoadoutSlotView: LoadoutSlotView\\n.*\\n    primaryButton: button\\n(.*\\n){5}        name: text \"Scattergun\"", screens[4]);
            // The equip is written to the player data in the settings file, not just shown.
            Assert.Contains("\"primary_id\":3,", saved);
        }

        [Fact]
        public void AWeaponsModOpensInTheSidebar()
        {
            // Only one dump is taken, after clicking the first mod entry in the first list.
            string screen = Screens("click MenusNavButton:Armory", "frames 60", "click LoadoutSlotView/primaryButton", "frames 60",
                "click weaponEntryPrefab(Clone)/unlockedLayout/editModButton", "frames 60", "click listRoots0/modEntryPrefab(Clone)/entryButton",
                "frames 30", "screen")[0];

            // The sidebar must show the weapon family's name and, further down, the mod's short
            // description.
            Assert.Matches("ModSidebarView\\n    weaponFamilyName: text \"Blaster\"\\n(.*\\n)*    shortDescriptionText: text \"Fully automatic energy rifle.\"", screen);
        }

        [Fact]
        public void ThePerkScreenListsThePerksWithTheEquippedAndLockedOnesOnEachVisitAndOfflineCannotEquip()
        {
            // A level 1 player owns perks 1 and 2 and has perk 1 equipped; other perks stay
            // locked.
            string settings = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"level_id\":1,\"badge_id\":1,\"avatar_id\":1," +
                "\"perk_id\":1},\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}]," +
                "\"perks\":[{\"id\":1,\"is_owned\":true},{\"id\":2,\"is_owned\":true}],\"friends\":[],\"inbox\":[]}}";
            // screens[1] is the first visit, screens[2] follows the equip click, and screens[3] is
            // the next visit after the dialog's ok button and a back press.
            string[] screens = Run(settings, "click MenusNavButton:Armory", "frames 60", "click perkParent/perkFlightSuitPrefab(Clone)/button",
                "frames 60", "screen", "click perkEntryPrefab(Clone)/unlockedLayout/equipButton", "frames 60", "screen", "click okButton", "frames 30",
                "click MenusBackButton", "frames 60", "click perkParent/perkFlightSuitPrefab(Clone)/button", "frames 60", "screen").Output.Split("--- screen");
            // The format arguments are {0}, a suffix on the button line; {1}, the button text; and
            // {2}, the perk name. The pattern requires those lines in a row within one entry.
            string entry = "name: text \"{2}\"\\nequipButton: button{0}\\n  text: text \"{1}\"\\nmaximizeToggleButton: button";

            Assert.Contains("PerkSelection(Clone): PerkSelection", screens[1]);
            // The equipped perk has a disabled button reading Equipped.
            Assert.Matches(string.Format(entry, " \\(disabled\\)", "Equipped", "Trigger Happy"), screens[1]);
            // The other owned perk has an enabled Equip button.
            Assert.Matches(string.Format(entry, "", "Equip", "Super Speed"), screens[1]);
            // A locked perk shows no Equip: the blueprints still missing, else the level it needs
            Assert.Contains("lockedDetailText: text \"0/5 BLUEPRINTS\"\nlockedName: text \"Sentry Machine Gun\"", screens[1]);
            Assert.Contains("lockedDetailText: text \"LEVEL 2 REQUIRED\"\nlockedName: text \"Super Shield\"", screens[1]);
            // Offline, the equip click brings up a failure dialog.
            Assert.Contains("titleText: text \"EQUIP FAILED\"", screens[2]);
            // The failed equip leaves Trigger Happy as the equipped perk.
            Assert.Matches(string.Format(entry, " \\(disabled\\)", "Equipped", "Trigger Happy"), screens[2]);
            // The next visit: the same entries in the same order, each with its own texts only
            Func<string, string[]> texts = screen => screen.Split('\n').Where(line => Regex.IsMatch(line, "^(name|lockedName|lockedDetailText): ")).ToArray();
            // Equal arrays mean the revisit adds, drops, reorders and mixes no entries' texts.
            Assert.Equal(texts(screens[1]), texts(screens[3]));
            // The two owned perks lead the list: the equipped one first, then the other.
            Assert.Equal(new[] { "name: text \"Trigger Happy\"", "name: text \"Super Speed\"" }, texts(screens[3]).Take(2));
        }

        [Fact]
        public void TheFlightSuitScreenOffersTheOwnedSuitsAndOfflineKeepsTheEquippedOne()
        {
            // The player owns suits 1 and 2 and has avatar 1 equipped.
            string settings = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"level_id\":2,\"badge_id\":1,\"avatar_id\":1," +
                "\"perk_id\":1},\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}]," +
                "\"avatars\":[{\"id\":1,\"is_owned\":true},{\"id\":2,\"is_owned\":true}],\"friends\":[],\"inbox\":[]}}";
            (string output, string saved) = Run(settings, "click MenusNavButton:Armory", "frames 60", "click flightSuitParent/perkFlightSuitPrefab(Clone)/button",
                "frames 60", "screen", "click flightSuitEntryPrefab(Clone)/unlockedLayout/equipButton", "frames 60", "screen", "click okButton", "frames 30",
                "click MenusBackButton", "frames 60", "click flightSuitParent/perkFlightSuitPrefab(Clone)/button", "frames 60", "screen");
            // As in the perk test, screens[1] is the first visit, screens[2] follows the equip
            // click, and screens[3] is the revisit.
            string[] screens = output.Split("--- screen");

            Assert.Contains("FlightSuitSelection(Clone): FlightSuitSelection", screens[1]);
            Assert.Matches("name: text \"Recruit\"\\nequipButton: button \\(disabled\\)\\n  text: text \"Equipped\"", screens[1]);
            Assert.Matches("name: text \"Vanguard\"\\nequipButton: button\\n  text: text \"Equip\"", screens[1]);
            // With both suits owned, no entry offers a purchase.
            Assert.DoesNotContain("buyButton", screens[1]);
            // The leading newline makes this match only a lockedCardView line at the start of a
            // line, with no indent.
            Assert.DoesNotContain("\nlockedCardView", screens[1]);
            Assert.Contains("titleText: text \"EQUIP FAILED\"", screens[2]);
            // After the failed equip, Recruit still has the disabled button.
            Assert.Matches("name: text \"Recruit\"\\nequipButton: button \\(disabled\\)", screens[2]);
            // The settings file keeps avatar 1, because the offline equip failed.
            Assert.Contains("\"avatar_id\":1,", saved);
            // "(?s)" lets "." cross lines, so this checks only that Recruit comes before Vanguard.
            Assert.Matches("(?s)name: text \"Recruit\".*name: text \"Vanguard\"", screens[3]); // in the same order on the next visit
        }

        [Fact]
        public void TheOmniMenusNavButtonsOpenTheTrayOnTheirPage()
        {
            // screens[0] is taken before any click; then one dump follows each nav button.
            string[] screens = Screens("screen", "click OmniNavButton:Inbox", "frames 30", "screen",
                "click OmniNavButton:Friends", "frames 30", "screen", "click OmniNavButton:GuidedPlay", "frames 30", "screen");

            // With the tray closed, the OmniMenu's first child line is the GuidedPlay nav button.
            Assert.Contains("OmniMenu\n  OmniNavButton:GuidedPlay: button", screens[0]);
            Assert.Contains("OmniMenu\n  headerText: text \"MESSAGES\"", screens[1]);
            // The friends page's header comes right after an add-friend button.
            Assert.Contains("OmniMenu\n  addFriendButton: button\n  headerText: text \"FRIENDS\"", screens[2]);
            // On the GuidedPlay page, other indented children may come before the header.
            Assert.Matches("OmniMenu\n(  .*\n)*  headerText: text \"BOUNTIES\"", screens[3]);
            Assert.DoesNotContain("collectButton", screens[3]); // the directives tray's entries: none assigned offline
        }

        [Fact]
        public void TheHomeNavButtonLeavesTheArmoryForHome()
        {
            // The Armory is opened first so the Home nav button has a screen to leave.
            string screen = Screens("click MenusNavButton:Armory", "frames 60", "click MenusNavButton:Home", "frames 60", "screen")[0];

            Assert.Contains("HomeView(Clone): HomeView", screen);
            // Going home must close the Armory, not cover it.
            Assert.DoesNotContain("LoadoutSelection", screen);
        }

        [Fact]
        public void ValorOpensTheLeaderboardOnItsThreeTabs()
        {
            string screen = Screens("click valorView/button", "frames 60", "screen")[0];

            // Exactly three button-and-text pairs must come right after the header, then
            // seasonView.
            Assert.Matches("LeaderboardView\\(Clone\\): LeaderboardView\\n(  button: button\\n  text: text .*\\n){3}  seasonView", screen);
        }

        [Fact]
        public void ANonAdministratorHasNoDebugMenu()
        {
            // BackQuote opens the debug view; the click on a debug menu item checks what an
            // ordinary guest can reach from it.
            string screen = Screens("key BackQuote", "click debugMenuItem(Clone)/button", "frames 5", "screen")[0];

            Assert.Contains("DebugView", screen);
            // The administrator's entries, such as RestartGame, must not be listed.
            Assert.DoesNotContain("RestartGame", screen);
        }

        [Fact]
        public void TheMidatorLoginTakesAnEmail()
        {
            // The login goes Settings, Account tab, account login, upsell login, and then text
            // typed into the email entry.
            string screen = Screens("click MenusNavButton:Settings", "frames 60", "click SettingsTabButton:Account", "click AccountSettingsView/loginButton", "frames 30",
                "click DORLANIXUpsell(Clone)/loginButton", "frames 30", "type loginEmail/entryButton ace@example.com", "frames 5", "screen")[0];

            // The input field echoes the typed address in its dump line.
            Assert.Contains("entryButton: input \"ace@example.com\"", screen);
        }

        [Fact]
        public void ANewClanNeedsANameAndItsTagOpensInTheTagEditor()
        {
            // Confirming with no name entered must raise the validation message; the tag editor is
            // then opened from the same creation screen.
            string[] screens = Screens("click MenusNavButton:Clan", "frames 60", "click createButton", "frames 60", "click confirmButton", "frames 10",
                "screen", "click tagCustomizeButton", "frames 60", "screen");

            Assert.Contains("messageText: text \"Please enter a clan name\"", screens[0]);
            // "[0-9]+" accepts any tag symbol number; the default tag text must be CLAN.
            Assert.Matches("ClanTagEditMenu\\(Clone\\): ClanTagEditMenu\n  icon: image ClanTagSymbol[0-9]+\n  text: text \"CLAN\"", screens[1]);
        }

        [Fact]
        public void TheSettingsScreenShowsTheSavedAudioVolumesOnItsAudioTabAlone()
        {
            // Each saved volume is distinct, so the dump shows which value went to which control.
            string settings = "{\"OfflineMode\":true,\"AudioSettingsData\":{\"MusicVolume\":25.0,\"SFXVolume\":40.0,\"VOVolume\":60.0}}";
            // Without Skip, screens[1] is the Settings screen on its first tab and screens[2] is
            // after the Audio tab click.
            string[] screens = Run(settings, "click MenusNavButton:Settings", "frames 60", "screen", "click SettingsTabButton:Audio", "frames 5", "screen")
                .Output.Split("--- screen");

            Assert.Contains("MenuSetingsView(Clone): MenuSetingsView", screens[1]);
            Assert.DoesNotContain("HomeView", screens[1]);
            // The first tab's panel alone, then the audio tab's
            Assert.Contains("GameplaySettingsOptionsView", screens[1]);
            Assert.DoesNotContain("AudioSettingsView", screens[1]);
            // The dump is cut at the audio panel so "^" anchors to it. If the panel is missing,
            // IndexOf returns -1 and Substring throws, which also fails the test.
            string audio = screens[2].Substring(screens[2].IndexOf("AudioSettingsView:"));
            // The values must appear in the order 25, 60, 40, that is music, then VO, then SFX,
            // matching the saved data.
            Assert.Matches("(?s)^AudioSettingsView: AudioSettingsView\\n.*\"25\".*\"60\".*\"40\"", audio);
            Assert.DoesNotContain("GameplaySettingsOptionsView", screens[2]);
            Assert.DoesNotContain("SettingsControlsView", screens[2]);
            Assert.DoesNotContain("virtualJoystickOption", screens[2]); // a phone's options
        }

        [Fact]
        public void OnAPhoneTheControlsSettingsShowItsJoystickAndHapticsOptions()
        {
            // Run takes no command-line arguments, so this calls RunWith directly with the
            // platform flag and repeats the start sequence and the closing "quit" by hand.
            string screen = BootProgram.RunWith(new[] { "--platform", "IPhonePlayer" }, "{\"OfflineMode\":true}", Features, false,
                "frames 60", "click guestLoginButton", "frames 300", "click MenusNavButton:Settings", "frames 60", "click SettingsTabButton:Controls", "frames 5", "screen", "quit").Output;

            // Two lines after the joystick option's header, its text line must read ADAPTIVE.
            Assert.Matches("virtualJoystickOption: IteratingListView\n(.*\n){2} +text: text \"ADAPTIVE\"", screen);
            Assert.Contains("hapticsOption: IteratingListView", screen);
        }

        [Fact]
        public void AConnectedPadShowsTheControllerLayoutInTheControlsSettings()
        {
            // The pad connects partway through, while the Controls tab is already open.
            string[] screens = Screens("click MenusNavButton:Settings", "frames 60", "click SettingsTabButton:Controls", "frames 5", "screen", "pad connect", "frames 60", "screen");

            // No controller layout is printed until a pad is connected.
            Assert.DoesNotContain("controllerLayout", screens[0]);
            // Once the pad is connected, the header and layout lines appear, nested inside the
            // controls view.
            Assert.Contains("controllerDisplayHeader: text \"\"\n    controllerLayout: text \"\"", screens[1]);
        }

        [Fact]
        public void TheMusicSliderSetsAndSavesTheMusicVolume()
        {
            (string output, string settings) = Run("{\"OfflineMode\":true}", "click MenusNavButton:Settings", "frames 60", "click SettingsTabButton:Audio", "slide musicSlider/slider 25",
                "frames 5", "screen");

            // The slider prints its value with two decimals, and the text beside it shows the
            // whole number.
            Assert.Contains("AudioSettingsView: AudioSettingsView\n    slider: slider 25.00\n    valueText: text \"25\"", output);
            // The slider's value must reach the settings file.
            Assert.Contains("\"MusicVolume\":25.0", settings);
        }

        [Fact]
        public void TheMouseSensitivitySliderSavesTheSensitivityInTheControlsRange()
        {
            (string output, string settings) = Run("{\"OfflineMode\":true}", "click MenusNavButton:Settings", "frames 60",
                "click SettingsTabButton:Controls", "slide SettingsControlsView/mouseXSensitivity/slider 75", "frames 5", "screen");

            // The slider and its text reflect the value set by the slide command.
            Assert.Contains("    slider: slider 75.00\n    valueText: text \"75\"\n", output);
            // The saved sensitivity must keep the slider's value, 75.
            Assert.Contains("\"MouseSensitivity\":75.0", settings);
        }

        [Fact]
        public void AGameplaySettingTurnedOffIsSavedToTheSettingsFile()
        {
            (string output, string settings) = Run("{\"OfflineMode\":true}", "click MenusNavButton:Settings", "frames 60",
                "click damageNumbers/previousButton", "frames 5", "screen");

            // previousButton moves the damage numbers option to OFF; its text line comes two lines
            // below the option's header.
            Assert.Matches("damageNumbers: IteratingListView\\n.*\\n.*\\n +text: text \"OFF\"", output);
            Assert.Contains("\"DamageNumbers\":false", settings);
            // Turning off one option must leave the player names option on.
            Assert.Contains("\"PlayerNames\":true", settings);
        }

        // Immersion mode (its setter isn't public) turned on is saved, and the next start reads it back
        [Fact]
        public void ImmersionModeTurnedOnIsStillOnAfterARestart()
        {
            // The first run's saved settings file is used as the second run's input.
            string settings = Run("{\"OfflineMode\":true}", "click MenusNavButton:Settings", "frames 60", "click immersionMode/nextButton", "frames 5").Settings;
            string output = Run(settings, "click MenusNavButton:Settings", "frames 60", "screen").Output;

            // The second start must show the option as ON without any click.
            Assert.Matches("immersionMode: IteratingListView\\n.*\\n.*\\n +text: text \"ON\"", output);
        }

        [Fact]
        public void AKeyPressedAtTheBindPromptBindsTheActionAndIsSaved()
        {
            (string output, string settings) = Run("{\"OfflineMode\":true}", "click MenusNavButton:Settings", "frames 60",
                "click SettingsTabButton:Controls", "click SettingsControlsView/fire/button", "frames 5", "screen", "key K", "frames 5", "screen");
            // screens[1] shows the bind prompt open; screens[2] comes after K is pressed.
            string[] screens = output.Split("--- screen");

            Assert.Contains("boundButtonText: text \"W\"", screens[1]); // the default bindings
            Assert.Contains("bindCommandText: text \"FIRE\"", screens[1]);
            // Pressing the key closes the prompt.
            Assert.DoesNotContain("bindCommandText", screens[2]);
            // The fire action now shows the new key.
            Assert.Contains("boundButtonText: text \"K\"", screens[2]);
            Assert.Contains("\"Fire\":{\"Button\":107,", settings); // KeyCode.K
        }

        /// <summary>
        /// Runs the game offline to the menus (guest login) on the commands; returns each screen it printed.
        /// </summary>
        private static string[] Screens(params string[] commands)
        {
            // Skip(1) drops the text before the first marker, so index 0 is the first dump.
            return Run("{\"OfflineMode\":true}", commands).Output.Split("--- screen").Skip(1).ToArray();
        }

        /// <summary>
        /// Runs the game with the settings file to the menus (offline, the guest login) on the commands; returns what
        /// it printed and the settings file it left.
        /// </summary>
        private static (string Output, string Settings) Run(string settings, params string[] commands)
        {
            // The guest login needs frames on both sides: the login screen must come up before the
            // click, and the menus must load after it.
            string[] start = { "frames 60", "click guestLoginButton", "frames 300" };
            // The final "quit" ends the session after the last command; if the game ends earlier,
            // later commands print nothing.
            return BootProgram.Run(settings, Features, false, start.Concat(commands).Append("quit").ToArray());
        }
    }
}
