/*
 * Tests the game's account jobs, home-screen reactions, popups, chat, seasons, bounties and
 * join-game controls through a dependency container filled by the project's own installers. Web
 * requests go to a local backend, whose URL the constructor writes into the BuildSettings
 * resource. Most tests set up the signed-in player, give the backend the answer it should send,
 * work a view or service as a player would, and step frames until the awaited callback or signal
 * arrives. They then check the request path and JSON body that were posted, and the state that
 * resulted. Views are built as inactive prefabs whose serialized fields are filled by Boot's
 * placeholders, and their private fields are read by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using Source.Core.Account;
using Source.Core.Audio;
using Source.Core.Boot;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Installers;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.Platform;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Responses.User;
using Source.Core.ZalbenexClientService;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.Home.Play;
using Source.Game.UI;
using Source.Game.UI.Chat;
using Source.Game.UI.CozyBar;
using Source.Game.UI.InviteFriends;
using Source.Game.UI.Login;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.Menus.CustomGames;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Lobby.EndRound;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.WebServiceTests;

namespace Game.Tests
{
    /// <summary>
    /// The account jobs, the menu events on the home screen, popups, chat, seasons, bounties and the ways into a game,
    /// through the services and views as the project's installers join them, against a local backend.
    /// </summary>
    public class AccountJobTests : LocalBackendTests
    {

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a freshly filled container
        /// and never sees another test's bindings or state.
        /// </summary>
        public AccountJobTests()
        {
            // Every web service the installers bind posts to the local backend through this URL.
            // The QuickPlay and CustomGames flags are on, which the play and custom-game tests
            // below use. Dispose sets the resource back to null.
            Host.AddResource("BuildSettings", new TextAsset("{\"APISettings\":{\"APIURL\":\"" + _backend.URL + "\",\"GameVersion\":7},"
                + "\"FeatureSettings\":{\"QuickPlay\":true,\"CustomGames\":true}}"));

            // The project context's installers and the menus' scene's, as example/Boot installs them; the system of
            // other menus holds the alias prompt
            Install<ProjectInstaller>();
            Install<ApplicationStateInstaller>();
            Install<AudioServiceInstaller>();
            Install<NeonServiceInstaller>();
            Install<ZalbenexServiceInstaller>();
            Install<MessageBoxInstaller>();
            // The installer is kept in a variable rather than installed through Install, because
            // its system prefab's menu list must be replaced before its bindings are installed.
            var otherMenus = Prefab<OtherMenuInstaller>("OtherMenuInstaller");
            OtherMenuSystem otherMenuSystem = Field<OtherMenuSystem>(otherMenus, "_otherMenuSystemPrefab");
            // _menus is a private instance field, so it is set by reflection. If it is renamed,
            // GetField returns null and SetValue throws.
            typeof(OtherMenuSystem).GetField("_menus", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(otherMenuSystem, new OtherMenu[] { Prefab<EnterAliasName>("EnterAliasName") });
            // Installed into the shared container only after the menu list holds the alias prompt.
            otherMenus.InstallBindings(_container);
            Install<CustomColorInstaller>();
            Install<EventSystemInstaller>();
            Install<MenuGameplayContextInstaller>();
            Install<MenuContextInstaller>();
            Install<MenuEventInstaller>();
            Install<ChatMenuInstaller>();

            // What MenusInstaller and CozyBarInstaller bind besides their views
            _container.BindSelf<MenuChangedSignal>();
            _container.BindSelf<CozyBarPressedSignal>();
            // Resolving and initializing come after every binding, so services that start on their
            // own find all their dependencies bound.
            _container.ResolveNonLazy();
            _container.Initialize();
        }

        /// <summary>
        /// The tests subscribe to this service and read it across several steps, so they rely on
        /// the container returning the same instance each time.
        /// </summary>
        private AccountService Accounts => _container.Resolve<AccountService>();

        [Fact]
        public void LoggingInWithTheEmailedCodeMakesTheMidatorLoginTheOneInUseAndRemembersIt()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            int changes = 0;
            // Counts MidatorLoginChanged events. The final check expects exactly 1 even though
            // both LogIn and Verify ran, so only the verified login changes the login in use.
            Accounts.MidatorLoginChanged += () => changes++;

            // The first answer only says a user was found. LogIn sends the given id as midator_id
            // together with the device's id.
            Answer("{\"success\":true,\"data\":{\"user_found\":true}}");
            AccountLoginResponse login = null;
            Accounts.LogIn("ace@example.com", r => login = r);
            RunFramesUntil(() => login != null);
            Assert.Equal("/account/login", LastRequest().Path);
            Assert.Equal("device-1", (string)LastBody()["data"]["device_id"]);
            Assert.Equal("ace@example.com", (string)LastBody()["data"]["midator_id"]);
            Assert.True(login.Data.UserFound);

            Answer("{\"success\":true,\"data\":{\"midator_id\":\"ace@example.com\",\"midator_token\":\"mt-1\"}}");
            AccountVerifyResponse verified = null;
            // The third argument is the remember flag, which is sent as remember_me and makes the
            // login appear in RememberedMidatorProfiles.
            Accounts.Verify("ace@example.com", "123456", true, r => verified = r);
            RunFramesUntil(() => verified != null);
            Assert.Equal("/account/verify", LastRequest().Path);
            Assert.Equal("123456", (string)LastBody()["data"]["midator_code"]);
            Assert.True((bool)LastBody()["data"]["remember_me"]);

            Assert.True(Accounts.IsMidatorLoggedIn);
            Assert.Equal("mt-1", Accounts.MidatorLogin.Token);
            Assert.Equal("ace@example.com", Assert.Single(Accounts.RememberedMidatorProfiles).ID);
            Assert.Equal(1, changes);
            // The token is written to a UserSettings file somewhere under the test's folder. Only
            // the first file found is read.
            Assert.Contains("mt-1", File.ReadAllText(Directory.GetFiles(_folder, "UserSettings*", SearchOption.AllDirectories)[0]));
        }

        [Fact]
        public void TheLoginSelectListsTheRememberedLoginAndTheOneChosenLogsInOnTheReload()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            // The remembered profile is put straight into the settings, without a Verify, so the
            // select screen has exactly one login to list.
            _container.Resolve<UserSettingsData>().RememberedProfiles.Add(new ProfileSettingsData { ID = "ace@example.com", Token = "mt-1" });
            var reloads = new List<SceneLocation>();
            _container.Resolve<ApplicationReloadSignal>().Register(reloads.Add);

            var select = Prefab<DORLANIXLoginSelect>("DORLANIXLoginSelect");
            // The prefab's fields are filled by placeholders, but its dependencies come only from
            // this Inject.
            _container.Inject(select); // as the prefab's context does
            RememberedLoginEntry[] entries = Field<RememberedLoginEntry[]>(select, "_loginEntries");
            Assert.Equal("ace@example.com", Field<TMP_Text>(entries[0], "_emailText").text);
            // Only one profile is remembered, so every entry after the first stays inactive.
            Assert.All(entries.Skip(1), entry => Assert.False(entry.gameObject.activeSelf));

            // Pressing the entry makes its token the login in use and asks for exactly one reload,
            // to Boot.
            Field<PressedButton>(entries[0], "_entryButton").onClick.Invoke();
            Assert.Equal("mt-1", Accounts.MidatorLogin.Token);
            Assert.Equal(SceneLocation.Boot, Assert.Single(reloads));
        }

        [Fact]
        public void OnTheHomeScreenThePlatformsOtherAccountIsOfferedAndTakingItSwitchesAndReloadsTheGame()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var reloads = new List<SceneLocation>();
            _container.Resolve<ApplicationReloadSignal>().Register(reloads.Add);

            // Success_Switch_Alias together with another alias means the platform's id belongs to
            // the player "Old".
            Answer("{\"success\":true,\"data\":{\"account_status\":\"Success_Switch_Alias\",\"user_id\":77,\"alias\":\"Old\",\"level_id\":1}}");
            AccountCheckPlatformResponse checkedPlatform = null;
            Accounts.CheckPlatform("steam-7", "steam", r => checkedPlatform = r);
            RunFramesUntil(() => checkedPlatform != null);
            Assert.Equal("/account/check-platform", LastRequest().Path);

            // The result of the check is shown only once the home screen is shown, as an Account
            // Alert naming the other alias.
            ShowHome();
            var messageBox = (MessageBox)_container.Resolve<IMessageBox>();
            Assert.True(messageBox.Visible);
            Assert.Equal("Account Alert", Field<TextMeshProUGUI>(messageBox, "_titleText").text);
            Assert.Contains("Old", Field<TextMeshProUGUI>(messageBox, "_descriptionText").text);

            Answer("{\"success\":true,\"data\":{\"account_status\":\"Success_Switch_Alias\",\"user_id\":77}}");
            // The queued answer serves the switch request that OK sends. The switch posts the
            // platform id that was checked, then the game reloads to Boot.
            Field<Button>(messageBox, "_okButton").onClick.Invoke();
            RunFramesUntil(() => reloads.Count == 1);
            Assert.Equal("/account/switch", LastRequest().Path);
            Assert.Equal("steam-7", (string)LastBody()["data"]["platform_id"]);
            Assert.Equal(SceneLocation.Boot, reloads[0]);

            // Logging out of a MIDATOR login leaves the device's own account
            Accounts.SetMidatorLogin(new ProfileSettingsData { ID = "ace@example.com", Token = "mt-1" });
            Answer("{\"success\":true,\"data\":{\"logged_out\":true}}");
            AccountLogoutResponse loggedOut = null;
            // LogOut clears the MIDATOR login set just above, so IsMidatorLoggedIn is false
            // afterwards.
            Accounts.LogOut("ace@example.com", r => loggedOut = r);
            RunFramesUntil(() => loggedOut != null);
            Assert.Equal("/account/logout", LastRequest().Path);
            Assert.False(Accounts.IsMidatorLoggedIn);
        }

        [Fact]
        public void AfterTheBootsLoginTheSignedInPlatformUsersOtherAccountIsOfferedOnTheHomeScreen()
        {
            // The platform's user gp-7 is signed in (the platform installer's editor setting); one answer serves the login,
            // the player's data and the platform's check, which finds gp-7's account to be another player's
            var posted = new List<(string Url, string Json)>();
            // Every post gets this same combined answer and is recorded, so the login, the player
            // data and the platform check all succeed.
            _container.Resolve<IAPIService>().RedirectPost((url, json, onAnswer, timeout) =>
            {
                posted.Add((url, json));
                onAnswer("{\"success\":true,\"data\":{\"auth\":{\"user_id\":42,\"user_token\":\"tok-42\"},\"current_time\":" + Now + ","
                    + "\"profile\":{\"user_id\":42,\"alias\":\"Ace\"},\"weapons\":[],\"weapon_types\":[],\"friends\":[],\"friend_presence\":[],"
                    + "\"clan_member_presence\":[],\"inbox\":[],\"account_status\":\"Success_Switch_Alias\",\"user_id\":77,\"alias\":\"Old\",\"level_id\":1}}", 200);
            });

            // The Boot scene over the project's bindings: the guest login, then the menus
            var boot = new DiContainer(_container);
            // The boot container is a child of the shared one, so Boot's bindings sit over the
            // project's bindings.
            var platform = Prefab<PlatformInstaller>("PlatformInstaller");
            // These two private settings make the platform installer sign in the editor user gp-7.
            TestFields.SetField(platform, "_authenticateFakeEditorUser", true);
            TestFields.SetField(platform, "_fakeUserEditorID", "gp-7");
            platform.InstallBindings(boot);
            Prefab<VisualDataInstaller>("VisualDataInstaller").InstallBindings(boot);
            var bootInstaller = Prefab<BootInstaller>("BootInstaller");
            bootInstaller.InstallBindings(boot);
            boot.ResolveNonLazy();
            boot.Initialize();
            SceneManager.RegisterSceneBuilder(SceneNames.Menus, () => { });
            try
            {
                Field<PressedButton>(Field<BootView>(bootInstaller, "_bootView"), "_guestLoginButton").onClick.Invoke();
                // Scene loads run at the start of a frame, so frames are stepped until Menus is
                // the active scene.
                RunFramesUntil(() => SceneManager.GetActiveScene().name == SceneNames.Menus);
            }
            finally
            {
                // Social.Active is static, so it is cleared whatever happens, which keeps a
                // platform made active during this boot out of later tests.
                Social.Active = null;
                // Disposed in the same finally block, so the boot container's bindings end with
                // this test even if the wait throws.
                boot.Dispose();
            }

            // Single throws unless exactly one check-platform request was posted during the boot.
            var check = JObject.Parse(posted.Single(post => post.Url.EndsWith("/account/check-platform")).Json);
            Assert.Equal("gp-7", (string)check["data"]["platform_id"]);
            Assert.Equal("gp", (string)check["data"]["platform_type"]);

            ShowHome();
            var messageBox = (MessageBox)_container.Resolve<IMessageBox>();
            Assert.True(messageBox.Visible);
            Assert.Equal("Account Alert", Field<TextMeshProUGUI>(messageBox, "_titleText").text);
            Assert.Contains("Old", Field<TextMeshProUGUI>(messageBox, "_descriptionText").text);
        }

        [Fact]
        public void AProfileNeedingANewAliasOpensTheAliasPromptWhichSendsTheAliasAndClosesOnceAccepted()
        {
            // need_new_alias true is what opens the alias prompt when the home screen shows.
            StartAs("{\"user_id\":42,\"alias\":\"Guest4821\",\"need_new_alias\":true}");
            var menus = _container.Resolve<OtherMenuSystem>();

            ShowHome();
            Assert.IsType<EnterAliasName>(menus.OpenMenu);
            // Closed while the alias is still needed (a scene change), the prompt opens again, once
            menus.Close();
            var prompt = Assert.IsType<EnterAliasName>(menus.OpenMenu);
            _container.Inject(prompt); // as the prefab's context does

            // The spaces around the alias are trimmed before sending: "  Nova " goes out as
            // "Nova".
            Field<TMP_InputField>(prompt, "_aliasInput").text = "  Nova ";
            Answer("{\"success\":true,\"data\":{\"success\":true,\"alias\":\"Nova\"}}");
            Field<PressedButton>(prompt, "_confirmButton").onClick.Invoke();
            // The prompt closes only once the answer accepts the alias. Until then OpenMenu stays
            // the prompt.
            RunFramesUntil(() => menus.OpenMenu == null);

            // Single also proves the alias was sent exactly once.
            Request edit = _backend.Requests.Single(request => request.Path == "/user/edit/alias");
            Assert.Equal("Nova", (string)JObject.Parse(edit.Body)["data"]["alias"]);
            ProfileData profile = _container.Resolve<IPlayerCache>().UserData.Profile;
            Assert.Equal("Nova", profile.Alias);
            // The cached profile takes the accepted alias and drops the need flag, so the prompt
            // doesn't open again.
            Assert.False(profile.NeedNewAlias);

            // With the prompt closed the home screen's events go on: the leaderboard is asked for
            RunFramesUntil(() => LastRequest().Path == "/leaderboard/current-season");
        }

        [Fact]
        public void APendingDeepLinkToAPlayersProfileFindsThePlayerAndOpensTheProfileScreen()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            DeepLinkContext deepLink = _container.Resolve<DeepLinkContext>();
            deepLink.HasPendingDeeplink = true;
            // The link's context is an alias ("Eve"). To open the screen, the alias is resolved to
            // a user id through /user/search.
            deepLink.ScreenDeepLink = new ScreenDeepLink { ID = ScreenId.Profile, TransitionType = ScreenTransitionType.Push, Context = "Eve" };
            object opened = null;
            // Records the screen and its context as one string, for example "Profile:51".
            _container.Resolve<RequestActiveMenuSignal>().Register((transition, screen, animate, context) => opened = screen + ":" + context);

            Answer("{\"success\":true,\"data\":{\"user\":{\"user_id\":51,\"alias\":\"Eve\"}}}");
            ShowHome();
            RunFramesUntil(() => opened != null);

            Assert.Equal("/user/search", LastRequest().Path);
            Assert.Equal("Eve", (string)LastBody()["data"]["alias"]);
            // The screen opens with the found user's id 51 as context, not the alias from the
            // link.
            Assert.Equal("Profile:51", opened);
            Assert.Equal("Eve", _container.Resolve<RemoteCache>().GetCachedUser(51).Profile.Alias);
            // The pending flag is cleared, so a later home screen doesn't follow the link again.
            Assert.False(deepLink.HasPendingDeeplink);
        }

        [Fact]
        public void AtTheStartOfANewSeasonTheHomeScreenFetchesTheLastSeasonsRewardsAndOpensTheSeasonResults()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var opened = new List<ScreenId>();
            _container.Resolve<RequestActiveMenuSignal>().Register((transition, screen, animate, context) => opened.Add(screen));

            // One answer serves both requests: the current season, then the pending rewards
            Answer(@"{""success"":true,""data"":{""season"":{""id"":4,""name"":""Summer"",""end_date"":" + (Now + 86400) + @"},""users"":[],""clans"":[],"
                   + @"""rewards"":[{""id"":9,""payload"":""{\""type\"":\""season\"",\""season_id\"":3,\""season_name\"":\""Spring\"",\""valor\"":640}""}]}}");
            // Showing home starts the chain: the season request first, then, for a new season, the
            // rewards request.
            ShowHome();
            RunFramesUntil(() => opened.Count == 1);

            // Skip(2) leaves out the two requests made before the home screen showed. Exactly the
            // season request, then the rewards request, follow in that order.
            Assert.Equal(new[] { "/leaderboard/current-season", "/user/rewards" }, _backend.Requests.Skip(2).Select(request => request.Path));
            Assert.Equal(ScreenId.SeasonResults, opened[0]);
            PendingRewardPayload lastSeason = _container.Resolve<ISeasonContext>().LastSeasonData;
            Assert.Equal("Spring", lastSeason.SeasonName);
            // The reward's payload is a JSON string inside the JSON answer. It is parsed into
            // season 3, "Spring", 640 valor.
            Assert.Equal(640, lastSeason.Valor);
            // The new-season flag is cleared once the results have been opened.
            Assert.False(_container.Resolve<ILeaderboardContext>().IsNewSeason);
        }

        [Fact]
        public void AFailedGameRequestShowsTheMessageBoxAndAReloadToHomeClosesTheOpenMenu()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var messageBox = (MessageBox)_container.Resolve<IMessageBox>();
            // The signal alone raises the message box, with no request sent. It has only an OK
            // button: the cancel button is inactive.
            _container.Resolve<RequestingGameFailedSignal>().Fire();
            Assert.True(messageBox.Visible);
            Assert.Equal("Failed to connect", Field<TextMeshProUGUI>(messageBox, "_titleText").text);
            Assert.False(Field<Button>(messageBox, "_cancelButton").gameObject.activeSelf);
            Field<Button>(messageBox, "_okButton").onClick.Invoke();
            Assert.False(messageBox.Visible);

            var menus = _container.Resolve<OtherMenuSystem>();
            var closed = new List<Type>();
            _container.Resolve<OtherMenuClosedSignal>().Register(closed.Add);
            // The prompt is opened directly, with no alias needed, just to have a menu open.
            EnterAliasName prompt = menus.Open<EnterAliasName>();
            Assert.Same(prompt, menus.OpenMenu);
            // A reload to Home closes the open menu and reports it once, by its type, through
            // OtherMenuClosedSignal.
            _container.Resolve<ApplicationReloadSignal>().Fire(SceneLocation.Home);
            Assert.Null(menus.OpenMenu);
            Assert.Equal(new[] { typeof(EnterAliasName) }, closed);
        }

        [Fact]
        public void ABountyIsDecryptedThenCollectedAndItsRewardSetsUpTheBountyBoxOpening()
        {
            // The slot's pack id is taken from the loaded data, so the reward's box rarity can be
            // compared with that pack's rarity.
            Pack pack = _container.Resolve<IDataService>().Packs[0];
            // The second argument adds JSON to the player's data: slot 1 is full with that pack,
            // and no badges are owned.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}", ",\"bounty_slots\":[{\"slot_id\":1,\"is_full\":true,\"pack_id\":" + pack.ID + "}],\"badges\":[]");
            var bounties = _container.Resolve<IBountyCollectionViewModel>();

            // What BountyCollection does when an available bounty is pressed, then the decrypted one
            Answer("{\"success\":true,\"data\":[{\"path\":\"bounty_slots(1).is_unlocking\",\"amount\":true},{\"path\":\"bounty_slots(1).ready_by\",\"amount\":" + (Now - 1) + "}]}");
            UnlockBountyResponse unlocked = null;
            bounties.UnlockBounty(1, r => unlocked = r);
            RunFramesUntil(() => unlocked != null);
            Assert.Equal("/user/bounty/unlock", LastRequest().Path);
            Assert.Equal(1, (int)LastBody()["data"]["slot_id"]);
            Assert.True(bounties.GetBountySlot(1).IsDecrypting);
            Assert.True(bounties.IsActionable);

            // Collecting empties slot 1 and makes badge 5 owned. These same updates come back as
            // collected.InventoryUpdates.
            Answer("{\"success\":true,\"data\":[{\"path\":\"bounty_slots(1).is_full\",\"amount\":false},{\"path\":\"badges(5).is_owned\",\"amount\":true}]}");
            UnlockBountyResponse collected = null;
            bounties.CollectBounty(1, r => collected = r);
            RunFramesUntil(() => collected != null);
            Assert.Equal("/user/bounty/collect", LastRequest().Path);
            Assert.False(bounties.GetBountySlot(1).IsFull);

            // The owned badge among the updates gives the opening a Badge reward with id 5, and
            // the box takes the pack's rarity.
            Assert.True(bounties.SetBountyOpenContext(pack.ID, collected.InventoryUpdates));
            var opening = _container.Resolve<IBountyOpenContext>();
            Assert.Equal(BountyRewardType.Badge, opening.RewardType);
            Assert.Equal(5, opening.RewardID);
            Assert.Equal(pack.Rarity, opening.BoxRarity);
        }

        [Fact]
        public void TheEndOfRoundRewardsSkipButtonEndsTheRewardsSequenceAndOpensTheLobby()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var opened = new List<ScreenId>();
            _container.Resolve<RequestActiveMenuSignal>().Register((transition, screen, animate, context) => opened.Add(screen));
            var rewards = Prefab<EndRoundRewardsView>("EndRoundRewardsView");
            _container.Inject(rewards); // as the scene's context does
            // With _noBounty set the sequence has no bounty to collect, so ending it goes straight
            // to the lobby.
            TestFields.SetField(rewards, "_noBounty", true); // a round with no bounty to collect

            // The skip trigger plays its clip, whose event ends the sequence (read in the next Update)
            Field<PressedButton>(rewards, "_skipButton").onClick.Invoke();
            Host.RunFrame(0.02f);
            // The first frame plays the skip clip and raises its event. The second frame's Update
            // acts on it and asks for the Lobby screen exactly once.
            Host.RunFrame(0.02f);

            Assert.Equal(ScreenId.Lobby, Assert.Single(opened));
        }

        [Fact]
        public void TheEndOfRoundRewardsPlayMovesTheRankBarFromTheOldXPToTheNewThroughTheRankUp()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var rewards = Prefab<EndRoundRewardsView>("EndRoundRewardsView");
            var rank = Field<RankContentsView>(rewards, "_rankContentsView");
            // The atlas bindings are installed before Inject, because the rank view's dependencies
            // include them.
            Install<ProjectAtlasInstaller>();
            _container.Inject(rank);
            // The bar's text reads "current/needed" XP within the level being shown.
            var xpText = Field<TMP_Text>(Field<AE_AnimateSlider>(rank, "_levelXPView"), "_xpText");

            // 180 XP of level 1 (1000 to level 2) to 1160, as the view shows a round's XP; its Play trigger starts the sequence
            rank.Populate(1, 2, 180, 1160);
            Field<Animator>(rewards, "_animator").SetTrigger("Play");
            Host.RunFrame(0.5f);
            Host.RunFrame(0.5f);
            // After 1 s the bar is still in level 1 and has moved from 180 to 425 of 1000.
            Assert.Equal("425/1000", xpText.text);
            for (int i = 0; i < 3; i++)
                Host.RunFrame(0.5f);
            // After 2.5 s it has passed the rank-up: 1160 − 1000 = 160 XP into level 2, shown
            // against 1500.
            Assert.Equal("160/1500", xpText.text);
        }

        [Fact]
        public void TheEndOfRoundRewardsShowTheXPThatALoadoutsWeaponGainedInTheRound()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var rewards = Prefab<EndRoundRewardsView>("EndRoundRewardsView");
            var loadouts = Field<LoadoutContentsView>(rewards, "_loadoutContentsView");
            _container.Inject(loadouts);
            IDataService data = _container.Resolve<IDataService>();

            // The Blaster went from 100 XP to 500 in the round, as the round stats' old weapon types and the updated ones say
            loadouts.Populate(new[] { new NorviRio.Core.LoadoutInfo(data.GetWeapon(1), data.GetWeapon(21)) },
                new Dictionary<int, PlayerWeaponType> { [1] = new PlayerWeaponType { ID = 1, XP = 100 } }, new[] { new PlayerWeaponType { ID = 1, XP = 500, LevelID = 2 } }, 1);
            var blaster = Field<LoadoutWeaponEntry>(Field<LoadoutEntry[]>(loadouts, "_entries")[0], "_primary");
            // The gain shown is the difference, 500 − 100 = +400, beside the weapon's name.
            Assert.Equal(("Blaster", "+400"), (Field<TMP_Text>(blaster, "_weaponText").text, Field<TMP_Text>(blaster, "_xpGainedText").text));
        }

        [Fact]
        public void QuickPlayAndThePlayButtonAskTheBackendForAGameAndAFailedRequestGivesTheButtonsBack()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"region\":\"EU\"}");
            var play = Prefab<PlayView>("PlayView");
            _container.Inject(play);
            var quickPlay = Field<Button>(play, "_quickplayButton");
            int failures = 0;
            _container.Resolve<RequestingGameFailedSignal>().Register(() => failures++);

            // Quick play asks for a server of the playlist; while asking, the join buttons are off
            _backend.Answer(200, "{\"success\":false,\"error\":{\"code\":3,\"message\":\"No servers\"}}", TimeSpan.FromMilliseconds(300));
            quickPlay.onClick.Invoke();
            Assert.False(quickPlay.interactable);
            RunFramesUntil(() => failures == 1);
            Assert.Equal("/game/join", LastRequest().Path);
            // Quick play joins by playlist, and the id sent is 3.
            Assert.Equal(3, (int)LastBody()["data"]["playlist_id"]);
            Assert.True(quickPlay.interactable);
            // The failure gives the button back and raises the message box through
            // RequestingGameFailedSignal.
            Assert.True(((MessageBox)_container.Resolve<IMessageBox>()).Visible);

            // Play (online) searches the matchmaker of the player's region
            Field<Button>(play, "_playButton").onClick.Invoke();
            // The play button's search fails too, so more than one failure is counted and the
            // buttons are given back again.
            RunFramesUntil(() => failures > 1);
            Assert.Equal("/game/search", LastRequest().Path);
            Assert.Equal("EU", (string)LastBody()["data"]["region"]);
            Assert.True(quickPlay.interactable);
        }

        [Fact]
        public void JoiningACustomGameByItsRoomCodeAsksTheBackendAndAnUnknownCodeFailsTheJoin()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var join = Prefab<JoinCustomGameController>("JoinCustomGameController");
            _container.Inject(join);
            var joinButton = Field<Button>(join, "_joinGameButton");
            int failedJoins = 0;
            _container.Resolve<JoinCustomGameFailedSignal>().Register(() => failedJoins++);

            Field<TMP_InputField>(join, "_codeEntry").text = "K7Q2Z";
            // A 404 with an error body counts as a failed join. The 300 ms delay lets the disabled
            // button be checked first.
            _backend.Answer(404, "{\"success\":false,\"error\":{\"code\":7,\"message\":\"Room not found\"}}", TimeSpan.FromMilliseconds(300));
            joinButton.onClick.Invoke();
            // The join button stays off until the request ends, which prevents a second join with
            // the same code.
            Assert.False(joinButton.interactable);
            RunFramesUntil(() => failedJoins == 1);

            Assert.Equal("/game/join", LastRequest().Path);
            Assert.Equal("K7Q2Z", (string)LastBody()["data"]["room_code"]);
            Assert.True(joinButton.interactable);
        }

        [Fact]
        public void CreatingACustomGamePostsTheChosenModeMapSizeAndPrivacyAndARefusalGivesTheControlsBack()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"region\":\"EU\"}");
            var create = Prefab<CreateCustomGameController>("CreateCustomGameController");
            _container.Inject(create);
            GameMode mode = _container.Resolve<IDataService>().GameModes[1];
            int failures = 0;
            _container.Resolve<RequestingGameFailedSignal>().Register(() => failures++);

            // The player steps to the second mode (Team Deathmatch), the second size (2 vs 2) and a private game
            foreach (string list in new[] { "_gameModeView", "_playerCountView", "_gameTypeView" })
            {
                Field<Button>(Field<IteratingListView>(create, list), "_nextButton").onClick.Invoke();
            }

            var createButton = Field<Button>(create, "_createGameButton");
            _backend.Answer(200, "{\"success\":false,\"error\":{\"code\":5,\"message\":\"No servers\"}}", TimeSpan.FromMilliseconds(300));
            createButton.onClick.Invoke();
            Assert.False(createButton.interactable);
            RunFramesUntil(() => failures == 1);

            Assert.Equal("/game/create", LastRequest().Path);
            JToken game = LastBody()["data"];
            Assert.Equal(mode.ID, (int)game["game_mode_id"]);
            // The map sent is the first of the chosen mode's parsed map ids.
            Assert.Equal(mode.ParsedMapIDs[0], (int)game["map_id"]);
            // The second size, 2 vs 2, is sent as max_players 4.
            Assert.Equal(4, (int)game["max_players"]);
            Assert.True((bool)game["is_private"]);
            Assert.Equal("EU", (string)game["region"]);
            Assert.True(createButton.interactable);
        }

        [Fact]
        public void OnceInTheRoomOfANewCustomGameTheFriendsChosenForItAreInvited()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var invited = new List<int>();
            _container.Resolve<FriendInvitedSignal>().Register(invited.Add);

            // What CreateCustomGameController keeps of the invite list once the game is created
            var customGame = _container.Resolve<CustomGameContext>();
            // These ids are only invited after the room is joined, not when the game is created.
            customGame.FriendsToInvite = new[] { 51, 52 };

            // The game server's client has joined the room
            Answer("{\"success\":true}");
            _container.Resolve<PostJoinRoomSignal>().Fire();
            // Invited is set once the invite request has been answered.
            RunFramesUntil(() => customGame.Invited);

            Assert.Equal("/friend/game/invite", LastRequest().Path);
            Assert.Equal(new[] { 51, 52 }, LastBody()["data"]["friend_ids"].ToObject<int[]>());
            // Each invited friend is reported through FriendInvitedSignal, in the same order as
            // the list.
            Assert.Equal(new[] { 51, 52 }, invited);
        }

        [Fact]
        public void ChatShowsTheMessagesOfTheRoomAndSendsWhatThePlayerTypes()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            var chat = _container.Resolve<IChatMenuController>();
            var view = (ChatMenuView)_container.Resolve<IChatMenuView>();
            var sent = new List<string>();
            _container.Resolve<SendChatMessageSignal>().Register(sent.Add);

            // A message from Bo relayed by the game server
            _container.Resolve<ChatMessageReceivedSignal>().Fire(null, "Bo", "gg", 43);
            ChatEntry entry = Assert.Single(view.GetComponentsInChildren<ChatEntry>());
            Assert.Equal("Bo: gg", Field<TextMeshProUGUI>(entry, "_chatText").text);
            Assert.True(entry.Visible);

            // The player opens the chat, types and ends the edit (Enter)
            chat.Display(true);
            Assert.True(view.Visible);
            var input = Field<TMP_InputField>(view, "_inputField");
            input.text = "hello";
            // Ending the edit sends the typed text. The frame that follows lets the view hide.
            input.DeactivateInputField();
            Host.RunFrame(0.02f);

            Assert.False(view.Visible);
            // The message goes out exactly once, through SendChatMessageSignal.
            Assert.Equal(new[] { "hello" }, sent);
        }

        /// <summary>
        /// The home screen is shown: MenuController tells so.
        /// </summary>
        private void ShowHome()
        {
            // Home-screen reactions such as the account alert, the alias prompt, deep links and
            // the season check are driven by this signal. Tests therefore queue the backend's
            // answer before calling this.
            _container.Resolve<MenuChangedSignal>().Fire(new MenuChangeData { OldScreen = ScreenId.Armory, NewScreen = ScreenId.Home });
        }

        /// <summary>
        /// A view as a prefab holds it: its serialized fields filled by example/Boot's placeholders.
        /// </summary>
        private static T Prefab<T>(string name, bool active = true) where T : Component
        {
            // The object starts inactive so that, as in Unity, the component's Awake and OnEnable
            // wait until the placeholders have filled its fields. If active is false they don't
            // run here.
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            T view = gameObject.AddComponent<T>();
            // Fill is found by reflection in the Boot program's assembly. If that type or method
            // is missing, GetType or GetMethod returns null and the call throws.
            typeof(Boot.Program).Assembly.GetType("Boot.Placeholders").GetMethod("Fill").Invoke(null, new object[] { view, null });
            gameObject.SetActive(active);
            return view;
        }

        private void Install<T>() where T : MonoInstaller
        {
            // The installer is named after its type and installs into the shared container, the
            // one the constructor fills.
            Prefab<T>(typeof(T).Name).InstallBindings(_container);
        }

        private static T Field<T>(object target, string name)
        {
            // Only instance non-public fields are searched, on the target's runtime type. A
            // private field declared in a base class isn't found and gives a
            // NullReferenceException, and a wrong T gives an InvalidCastException.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public override void Dispose()
        {
            // The resource holds this test's backend URL, so it is removed before the base class
            // disposes the rest.
            Host.AddResource("BuildSettings", null);
            base.Dispose();
        }
    }
}
