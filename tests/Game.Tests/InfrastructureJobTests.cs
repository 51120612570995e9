/*
 * Builds each scene from code and drives the game through it. A test registers a builder that
 * makes a SceneContext object, lets the setup add installers, and loads the scene additively. The
 * installers' serialized fields are set by SetField or created by Fill. The test then presses
 * keys, invokes buttons, fires signals and runs frames through Host, and asserts on resolved
 * services, statics and logged text. A project context stays until Dispose destroys it, while
 * gameplay scenes are unloaded by their own tests. Each instance points Host.PersistentDataPath at
 * its own temporary folder and restores the old path afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Neon.Core.Client;
using Newtonsoft.Json;
using NorviRio.Core;
using NorviRio.Unity.Debugging;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Installers;
using Source.Core.AssetBundleServices;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Debugging;
using Source.Core.GenericSignals;
using Source.Core.Installers;
using Source.Core.Overlays;
using Source.Core.Platform;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.ThirdParty;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.ZalbenexClientService;
using Source.Game.Data;
using Source.Game.Graphics;
using Source.Game.InputDevices;
using Source.Game.Installers;
using Source.Game.Objects;
using Source.Game.Settings;
using Source.Game.Signals;
using Source.Game.UI;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.InGameRespawn;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.PhotoStudio;
using Source.Game.UI.Signals;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestFields;

namespace Game.Tests
{
    /// <summary>
    /// The app's infrastructure (lifecycle, debug menu, asset bundles and visual data, Steam and the platform, input
    /// devices, graphics settings, photo studio, telemetry), each through the installers and services the program
    /// joins, in scenes whose contexts hold those installers.
    /// </summary>
    [Collection("SBM scenes")]
    public class InfrastructureJobTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance, since xUnit builds one instance per test, named
        /// with a GUID's 32 hex digits. It is not created here, only by a test that writes into it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "InfrastructureJobTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read when the instance is built, before the constructor body repoints
        /// Host.PersistentDataPath, so Dispose can put the earlier path back.
        /// </summary>
        private readonly string _previousDataPath = Host.PersistentDataPath;

        public InfrastructureJobTests()
        {
            Host.PersistentDataPath = _folder;
        }

        /// <summary>
        /// Runs after each test. It destroys a project context left by LoadScene(..., true), which
        /// would otherwise outlive the test's scenes, then restores the data path and deletes the
        /// folder with its contents.
        /// </summary>
        public void Dispose()
        {
            if (SceneContext.Project != null)
            {
                UnityEngine.Object.Destroy(SceneContext.Project.gameObject);
                // Unity defers Destroy to the end of the frame, so one frame is run for the
                // project object to be gone before the next test.
                Host.RunFrame(0.02f);
            }

            Host.PersistentDataPath = _previousDataPath;
            // Checked because only a test that writes settings creates the folder, and
            // Directory.Delete throws on a missing one.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void LosingTheInternetWarnsThePlayerAndTheirConfirmationReloadsTheGameToTheBootScene()
        {
            // Declared outside the setup so one verifier can go into the private _verifier field
            // of both the state installer and the service, and then be driven by the test.
            InternetReachabilityVerifier verifier = null;
            SceneContext context = LoadScene("Lifecycle", contextObject =>
            {
                verifier = contextObject.AddComponent<InternetReachabilityVerifier>();
                contextObject.AddComponent<ProjectInstaller>();
                SetField(contextObject.AddComponent<ApplicationStateInstaller>(), "_verifier", verifier);
                GameObject messageBox = Host.CreatePrefab("MessageBox");
                SetField(contextObject.AddComponent<MessageBoxInstaller>(), "_messageBoxPrefab", Fill(messageBox.AddComponent<MessageBox>()));
                var service = new GameObject("ApplicationService");
                service.transform.SetParent(contextObject.transform, false);
                SetField(service.AddComponent<ApplicationService>(), "_verifier", verifier);
            }, true);
            var box = (MessageBox)context.Container.Resolve<IMessageBox>();
            // An empty builder, so the reload to the boot scene has a scene to load.
            SceneManager.RegisterSceneBuilder(SceneNames.Boot, () => { });

            // Going offline is enough to show the warning; no frame is run before the check.
            verifier.status = InternetReachabilityVerifier.Status.Offline;
            Assert.True(box.Visible);
            Assert.Equal("Internet connection", box.transform.Find("_titleText").GetComponent<TextMeshProUGUI>().text);

            box.transform.Find("_okButton").GetComponent<Button>().onClick.Invoke();
            // Five frames of 0.02 s let the reload finish before the active scene is checked.
            for (int i = 0; i < 5; i++)
            {
                Host.RunFrame(0.02f);
            }

            Assert.Equal(SceneNames.Boot, SceneManager.GetActiveScene().name);
            // Still offline on the boot screen: the warning again
            Assert.True(box.Visible);
        }

        [Fact]
        public void AnAdministratorOpensTheDebugMenuWithTheBackQuoteAndItsItemsRunTheirScripts()
        {
            SceneContext context = LoadScene("Debug", contextObject =>
            {
                contextObject.AddComponent<ProjectInstaller>();
                contextObject.AddComponent<ApplicationStateInstaller>();
                var installer = contextObject.AddComponent<DebugMenuInstaller>();
                // DebugView is found by its full name in the assembly of DebugService and added by
                // type. Fill then creates the children its serialized fields need, as it does for
                // the three prefabs below.
                SetField(installer, "_view", Fill((MonoBehaviour)Host.CreatePrefab("DebugView").AddComponent(typeof(DebugService).Assembly.GetType("Source.Core.Debugging.DebugView"))));
                SetField(installer, "_debugMenuItem", Fill(Host.CreatePrefab("DebugMenuItem").AddComponent<DebugMenuItem>()));
                SetField(installer, "_fpsMenuPrefab", Fill(Host.CreatePrefab("FPSDebugMenu").AddComponent<FPSDebugMenu>()));
                SetField(installer, "_overlay", Fill(Host.CreatePrefab("Overlay").AddComponent<Overlay>()));
            }, true);
            var debug = (DebugService)context.Container.Resolve<IDebugService>();
            SceneLocation? reloaded = null;
            // Records the location the reload signal carries; it stays null if RestartGame never
            // fires it.
            context.Container.Resolve<ApplicationReloadSignal>().Register(location => reloaded = location);

            // The boot's player data names an administrator
            context.Container.Resolve<IPlayerCache>().UserData = JsonConvert.DeserializeObject<UserData>(
                "{\"profile\":{\"user_id\":5,\"is_admin\":true},\"weapons\":[],\"weapon_types\":[],\"loadouts\":[],\"perks\":[]}");
            // Checks access against the user data set just above, whose profile is marked as
            // admin.
            debug.ValidateAccess();
            // The menus replace the boot scene; the debug menu stays
            SceneManager.RegisterSceneBuilder("DebugMenus", () => { });
            SceneManager.LoadScene("DebugMenus");
            // The key is down for one frame and then released, so no key stays held in later
            // frames or tests.
            Host.PressKey(KeyCode.BackQuote);
            Host.RunFrame(0.02f);
            Host.ReleaseKey(KeyCode.BackQuote);
            Assert.True(debug.Visible);

            // Single throws unless exactly one item is named RestartGame.
            DebugMenuItem restart = UnityEngine.Object.FindObjectsOfType<DebugMenuItem>().Single(item => item.Name == "RestartGame");
            // Presses the item's button with the left mouse button; the reload is expected without
            // running a frame.
            restart.GetComponentInChildren<PressedButton>().OnPointerDown(new PointerEventData(null) { button = PointerEventData.InputButton.Left });

            Assert.Equal(SceneLocation.Boot, reloaded);
        }

        [Fact]
        public void WhileTheNetworkGraphIsShownTheClientCountsItsTrafficAndTheGraphDrawsItsRateAndPing()
        {
            // Built directly, outside any scene; the graph reads it through its GameClient
            // property.
            var client = new GameClient(false);
            var graph = new GameObject("NetworkMonitorGraph").AddComponent<NetworkMonitorGraph>();
            graph.GameClient = client;
            // As the debug menu's ShowNetworkGraph has NeonService turn the client's monitoring on
            client.MonitorTraffic = true;
            try
            {
                // A kilobyte's message from the server, handled as NeonService's tick does
                client.QueueIncoming(MsgType.MsgPlayerChat, new byte[1000]);
                // Pumping hands the queued message to the client, which counts its 1000 bytes
                // while monitoring is on.
                client.PumpMessageQueue();
                // One frame for the graph to draw; Host.GuiLabels holds the labels the asserts
                // look for.
                Host.RunFrame(0.02f);
                // The 1000 bytes received show as 1.0 KB/s.
                Assert.Contains("Game server\n1.0 KB/s", Host.GuiLabels);
                Assert.Contains("Ping:\t0ms", Host.GuiLabels);

                // With monitoring off, the next frame must draw no traffic label.
                client.MonitorTraffic = false;
                Host.RunFrame(0.02f);
                Assert.DoesNotContain(Host.GuiLabels, label => label.StartsWith("Game server"));
            }
            finally
            {
                // Runs even when an assert fails, so the graph object does not go on drawing
                // labels in later frames.
                client.MonitorTraffic = false;
                UnityEngine.Object.Destroy(graph.gameObject);
            }
        }

        [Fact]
        public void TheBootLoadsTheBundlesResourcesAndVisualDataOfTheAssetsAtHand()
        {
            // Visual data among the game's resources (no bundles to download: the simulated bundles hand over these)
            WeaponVisualData rifle = ScriptableObject.CreateInstance<WeaponVisualData>();
            // Distinct IDs for the two kinds of data; 4712 is only a perk, so GetWeapon(4712) must
            // give null.
            rifle.ID = 4711;
            PerkVisualData shield = ScriptableObject.CreateInstance<PerkVisualData>();
            shield.ID = 4712;
            Host.AddResource("InfrastructureJobTests/Rifle", rifle);
            Host.AddResource("InfrastructureJobTests/Shield", shield);
            SceneContext context = LoadScene("Bundles", contextObject =>
            {
                contextObject.AddComponent<ProjectInstaller>();
                contextObject.AddComponent<ApplicationStateInstaller>();
                contextObject.AddComponent<VisualDataInstaller>();
            }, true);
            var bundles = context.Container.Resolve<IAssetBundleService>();
            var resources = context.Container.Resolve<IResourceService>();
            var visualData = context.Container.Resolve<IVisualDataService>();

            // As the boot controller does before it opens the menus
            IEnumerator boot()
            {
                // Each step yields the previous one's routine, so the order is bundles, then
                // resources, then the visual data.
                yield return bundles.Initialize(PlatformUtility.GetCurrentPlatformName(), context.Container.Resolve<IAPIService>().GetCDNLocation());
                yield return resources.Initialize();
                visualData.LoadVisualData();
            }
            context.Container.Resolve<ICoroutine>().StartCoroutine(boot());
            // At most five frames of 0.02 s. The loop stops as soon as Loaded turns true, and the
            // assert below fails if it never does.
            for (int i = 0; i < 5 && !visualData.Loaded; i++)
            {
                Host.RunFrame(0.02f);
            }

            Assert.True(visualData.Loaded);
            Assert.Same(rifle, visualData.GetWeapon(4711));
            Assert.Same(shield, visualData.GetPerk(4712));
            // Lookups are per type: an ID known only as a perk is no weapon.
            Assert.Null(visualData.GetWeapon(4712));
            // A resource by its path, cached once loaded
            Assert.Same(rifle, resources.GetAsset<WeaponVisualData>("InfrastructureJobTests/Rifle"));
            // GetAsset has put the asset into ResourceCache under its path.
            Assert.True(context.Container.Resolve<ResourceCache>().ContainsAssets("InfrastructureJobTests/Rifle"));
        }

        [Fact]
        public void WithoutSteamRunningAndNoPlatformUserTheGameStartsAndLogsInOnItsOwnPath()
        {
            SceneContext context = null;
            // Log captures what the scene's start writes, including ten frames after it; context
            // is assigned inside the lambda.
            string start = Log(() => context = LoadScene("Platform", contextObject =>
            {
                contextObject.AddComponent<ProjectInstaller>();
                contextObject.AddComponent<PlatformInstaller>();
            }, true));

            // Steam is not started, and the platform's sign-in fails: the game goes on as a plain computer
            Assert.False(SteamService.Initialized);
            Assert.False(SteamService.Authenticated);
            // No Steam ID: the local user equals CSteamID.Nil.
            Assert.Equal(CSteamID.Nil.m_SteamID, SteamService.LocalUserID.m_SteamID);
            Assert.Contains("Platform authentication failed", start);
            Assert.False(context.Container.Resolve<IPlatformService>().IsAuthenticated);
            // Not a single Steamworks message is logged while starting.
            Assert.DoesNotContain("Steamworks", start);

            // The login uploads no Steam friends
            int authenticated = 0;
            var api = context.Container.Resolve<IClientAPIService>();
            api.UserAuthenticated += userID => authenticated = userID;
            // The offline login raises UserAuthenticated with the user ID passed in, 8 here.
            string login = Log(() => api.AuthenticateOffline(8, null));
            Assert.Equal(8, authenticated);
            // No friends were counted in the settings data, and no upload was logged.
            Assert.Equal(0, context.Container.Resolve<UserSettingsData>().FriendListCount);
            Assert.DoesNotContain("Upload friends", login);
        }

        [Fact]
        public void HeldKeysBecomeThePlayersMovesAndAPressedDodgeTheNextInputsDodge()
        {
            // The input settings asset: WASD, space to dodge
            InputDeviceSettings settings = ScriptableObject.CreateInstance<InputDeviceSettings>();
            // Written straight into the asset's private field. The test presses A, W and Space,
            // and D is bound so the test can check it stays off.
            SetField(settings, "_desktopButtons", new DesktopButtons
            {
                MoveLeft = new Key(KeyCode.A), MoveRight = new Key(KeyCode.D), MoveUp = new Key(KeyCode.W), Dodge = new Key(KeyCode.Space),
                Fire = new Key(KeyCode.Mouse0), SwitchWeapons = new Key(KeyCode.Q), Menu = new Key(KeyCode.Escape)
            });
            // An empty ControllerMappings rather than a null field.
            SetField(settings, "_controllerButtons", new ControllerMappings());
            // The project scene is loaded first and kept; the gameplay scene is then added as a
            // plain scene context.
            LoadScene("InputProject", contextObject =>
            {
                SetField(contextObject.AddComponent<ProjectInstaller>(), "_inputDeviceSettings", settings);
                contextObject.AddComponent<ApplicationStateInstaller>();
                contextObject.AddComponent<SignalInstaller>();
                SetField(contextObject.AddComponent<EventSystemInstaller>(), "_eventSystem", contextObject.AddComponent<EventSystem>());
                contextObject.AddComponent<ZalbenexServiceInstaller>();
            }, true);
            SceneContext gameplay = LoadScene("GameplayInput", contextObject =>
            {
                contextObject.AddComponent<GameplayUISignalInstaller>();
                Fill(contextObject.AddComponent<InputDeviceInstaller>());
            });
            var device = gameplay.Container.Resolve<IInputDevice>();

            // Left and up held, dodge pressed; a frame later all let go
            KeyCode[] keys = { KeyCode.A, KeyCode.W, KeyCode.Space };
            // All three keys go down before the same frame, and the input is read after it.
            Array.ForEach(keys, Host.PressKey);
            Host.RunFrame(0.02f);
            PlayerInputState held = device.GetInput();
            // Released together, with one more frame before the second read.
            Array.ForEach(keys, Host.ReleaseKey);
            Host.RunFrame(0.02f);
            PlayerInputState released = device.GetInput();

            Assert.True(held.MoveLeft && held.MoveUp && held.Dodge);
            Assert.False(held.MoveRight);
            Assert.False(released.MoveLeft || released.MoveUp || released.Dodge);
            // Only the gameplay scene is unloaded; the project context is left for Dispose.
            UnloadScene("GameplayInput");
        }

        // On the desktop, a click of the mouse is the tap
        [Fact]
        public void AfterTheLocalPlayersDeathATapOnTheScreenOpensTheLoadoutChoice()
        {
            // Game settings holding a default GameplayUISettings, handed to the project installer
            // below.
            GameSettings gameSettings = ScriptableObject.CreateInstance<GameSettings>();
            SetField(gameSettings, "_gameplayUISettings", new GameplayUISettings());
            LoadScene("RespawnProject", contextObject =>
            {
                var project = contextObject.AddComponent<ProjectInstaller>();
                SetField(project, "_gameSettings", gameSettings);
                SetField(project, "_inputDeviceSettings", ScriptableObject.CreateInstance<InputDeviceSettings>());
                contextObject.AddComponent<ApplicationStateInstaller>();
                contextObject.AddComponent<SignalInstaller>();
                SetField(contextObject.AddComponent<EventSystemInstaller>(), "_eventSystem", contextObject.AddComponent<EventSystem>());
                contextObject.AddComponent<ZalbenexServiceInstaller>();
            }, true);
            SceneContext gameplay = LoadScene("Respawn", contextObject =>
            {
                contextObject.AddComponent<GameplayUISignalInstaller>();
                Fill(contextObject.AddComponent<InputDeviceInstaller>());
                Fill(contextObject.AddComponent<InGameRespawnInstaller>());
            });
            int shown = 0;
            // Counts each firing of the show-loadout signal.
            gameplay.Container.Resolve<GameplayShowLoadoutSignal>().Register(() => shown++);

            // The local player dies; a tap before the respawn text shows (2 s) counts for nothing, one after it does
            gameplay.Container.Resolve<PawnKilledSignal>().Fire(new BasePlayerController(), null, null);
            // The first tap spans about 0 to 0.15 s after the death, three frames of 0.05 s, so it
            // falls before the 2 s mark.
            Tap();
            // 50 frames of 0.05 s add 2.5 s, so the second tap begins at about 2.65 s, past 2 s.
            Frames(50);
            // Copied before the second tap so the two counts can be checked apart.
            int early = shown;
            Tap();

            Assert.Equal(0, early);
            Assert.Equal(1, shown);
            UnloadScene("Respawn");
        }

        [Fact]
        public void TheFrameRateAndScreenModeChosenInTheSettingsReachTheGameAndItsPhysics()
        {
            // Written before the scene loads, so the game starts from FPS 60 and full-screen mode
            // 1.
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "UserSettings.dat"), "{\"GameplaySettingsData\":{\"FPS\":60,\"FullScreenMode\":1}}");
            MonoBehaviour options = null;
            SceneContext context = LoadScene("Settings", contextObject =>
            {
                contextObject.AddComponent<ProjectInstaller>();
                contextObject.AddComponent<ApplicationStateInstaller>();
                contextObject.AddComponent<SignalInstaller>();
                contextObject.AddComponent<ZalbenexServiceInstaller>();
                // The view's type is found by full name in UserSettingsData's assembly. Fill
                // creates children named after its fields, and theirs in turn, which the test
                // finds by paths such as _fps/_nextButton.
                options = Fill((MonoBehaviour)new GameObject("GameplaySettingsOptions").AddComponent(typeof(UserSettingsData).Assembly.GetType("Source.Game.UI.Menus.Settings.GameplaySettingsOptionsView")));
            });
            // Resolved before the clicks, so a ClientPhysics instance exists when the frame rate
            // changes.
            context.Container.Resolve<ClientPhysics>();

            // 60 (DEFAULT) → 90; full screen window → maximized window
            options.transform.Find("_fps/_nextButton").GetComponent<Button>().onClick.Invoke();
            options.transform.Find("_fullScreen/_nextButton").GetComponent<Button>().onClick.Invoke();

            Assert.Equal("90", options.transform.Find("_fps/_text").GetComponent<TextMeshProUGUI>().text);
            // The new rate reaches Unity's target frame rate and ClientPhysics, whose time per
            // frame becomes 1/90 s.
            Assert.Equal(90, Application.targetFrameRate);
            Assert.Equal(90, ClientPhysics.FrameRate);
            Assert.Equal(1f / 90f, ClientPhysics.TimePerFrame);
            Assert.Equal(90, context.Container.Resolve<UserSettingsData>().GameplaySettingsData.FPS);
            Assert.Equal(FullScreenMode.MaximizedWindow, Screen.fullScreenMode);
            // Sets the rate back to 60 for whatever listens for it, before the scene goes.
            context.Container.Resolve<FrameRateChangedSignal>().Fire(60f);
            UnloadScene("Settings");
            // Unity's application and screen settings are static, so they are reset by hand; -1 is
            // Unity's default target frame rate.
            Application.targetFrameRate = -1;
            Screen.fullScreenMode = FullScreenMode.Windowed;
        }

        [Fact]
        public void ThePhotographerOfTheMenusRendersASubjectToAPngOfTheSettingsSize()
        {
            SceneContext context = LoadScene("PhotoStudio", contextObject =>
            {
                // The studio prefab: a camera and the stage the subject stands on
                GameObject prefab = Host.CreatePrefab("Photographer");
                var stage = new GameObject("Stage");
                stage.transform.SetParent(prefab.transform, false);
                Photographer photographer = prefab.AddComponent<Photographer>();
                // Camera and stage go into the photographer's private fields, as the prefab's
                // serialization would set them.
                SetField(photographer, "_camera", prefab.AddComponent<Camera>());
                SetField(photographer, "_subjectRootTransform", stage.transform);
                SetField(contextObject.AddComponent<PhotographerInstaller>(), "_photographer", photographer);
            });
            Photographer studio = context.Container.Resolve<Photographer>();
            PhotoSettingsData settings = ScriptableObject.CreateInstance<PhotoSettingsData>();
            settings.Width = 8;
            settings.Height = 5;
            var weapon = new GameObject("Weapon");

            byte[] png = studio.SnapPNG(weapon, settings);

            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
            // The first chunk's type sits at bytes 12 to 15, after the 8-byte signature and the
            // chunk's 4-byte length.
            Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
            // Width and height are the IHDR's first two fields, big-endian, at bytes 16 and 20.
            // They read 32 by 20, four times each side of the 8 by 5 settings.
            Assert.Equal(32, BigEndian(png, 16));
            Assert.Equal(20, BigEndian(png, 20));
            // Unity's == gives true for a destroyed object, so the subject was destroyed after the
            // shot.
            Assert.True(weapon == null);
            // The camera is left disabled once the shot is taken.
            Assert.False(studio.GetComponent<Camera>().enabled);
            UnloadScene("PhotoStudio");
        }

        // The gameplay scene's directional light joins the scene's lights once the scene shows, as the directional light it is
        [Fact]
        public void TheDirectionalLightJoinsTheLightsAsDirectionalOnceTheGameplaySceneShows()
        {
            SBMDirectionalLight sun = null;
            SceneContext context = LoadScene("Lights", contextObject =>
            {
                contextObject.AddComponent<GameplaySceneSignalInstaller>();
                var light = new GameObject("sun");
                // The Light is already directional before the scene shows; the wrapper gets it
                // through its private _light field.
                light.AddComponent<Light>().type = LightType.Directional;
                sun = light.AddComponent<SBMDirectionalLight>();
                SetField(sun, "_light", light.GetComponent<Light>());
            });

            // Firing the visible signal is the moment the light joins; LightType is checked after
            // it.
            context.Container.Resolve<GameplaySceneVisibleSignal>().Fire();

            Assert.Equal(LightType.Directional, sun.LightType);
            UnloadScene("Lights");
        }

        [Fact]
        public void SceneLoadsOfTheAuthenticatedPlayerGoToTheAnalytics()
        {
            // A project context whose only installer is ProjectInstaller.
            SceneContext context = LoadScene("Telemetry", contextObject => contextObject.AddComponent<ProjectInstaller>(), true);
            SceneManager.RegisterSceneBuilder("TelemetryNext", () => { });
            ISceneLoader loader = context.Container.Resolve<ISceneLoader>();

            // Before any login, both telemetry events are refused and logged, and nothing reaches
            // Unity Analytics.
            string beforeLogin = Log(() => loader.LoadScene("TelemetryNext"));
            // Logs in offline as user 7, so the next load is made by an authenticated player.
            context.Container.Resolve<IClientAPIService>().AuthenticateOffline(7, null);
            string afterLogin = Log(() => loader.LoadScene("TelemetryNext"));

            Assert.Contains("Cannot fire Start Scene Load Telemetry Event -- Not Authenticated!", beforeLogin);
            Assert.Contains("Cannot fire Completed Scene Load Telemetry Event -- Not Authenticated!", beforeLogin);
            Assert.DoesNotContain("Unity Analytics", beforeLogin);
            // The start and the end of the load, each a Unity Analytics event (and a GameAnalytics one)
            Assert.Equal(2, Regex.Matches(afterLogin, "Unity Analytics Result: Ok").Count);
            Assert.DoesNotContain("Not Authenticated", afterLogin);
        }

        /// <summary>
        /// The mouse's button pressed on the screen and let go, a frame each (with two frames after).
        /// </summary>
        private static void Tap()
        {
            // The button is down for one 0.05 s frame; the two frames after the release let the UI
            // react before the caller checks.
            Host.PressKey(KeyCode.Mouse0);
            Frames(1);
            Host.ReleaseKey(KeyCode.Mouse0);
            Frames(2);
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each frame advances 0.05 s, so 20 frames make one second.
                Host.RunFrame(0.05f);
            }
        }

        /// <summary>
        /// What the game logs while it runs the action and then a few frames.
        /// </summary>
        private static string Log(Action action)
        {
            // Kept so both streams are restored in the finally block even if the action throws.
            TextWriter output = Console.Out, errors = Console.Error;
            var log = new StringWriter();
            // Out and Error share one writer, since Debug sends plain logs to Out and warnings,
            // errors and exceptions to Error; the text keeps their order.
            Console.SetOut(log);
            Console.SetError(log);
            try
            {
                action();
                // Ten more frames of 0.02 s (0.2 s) catch what the game logs a little later, such
                // as from coroutines.
                for (int i = 0; i < 10; i++)
                {
                    Host.RunFrame(0.02f);
                }
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(errors);
            }

            return log.ToString();
        }

        private static int BigEndian(byte[] bytes, int at)
        {
            // Four bytes, most significant first; for example 0, 0, 0, 32 gives 32.
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }

        /// <summary>
        /// Loads a scene holding one scene context with the installers the setup adds to its object; a project context
        /// survives the scene loads of the test (which destroys it at its end).
        /// </summary>
        private static SceneContext LoadScene(string name, Action<GameObject> setup, bool project = false)
        {
            // Set by the builder when the scene is built. The builder is registered under the
            // given name, so each test uses its own scene names.
            SceneContext context = null;
            SceneManager.RegisterSceneBuilder(name, () =>
            {
                var contextObject = new GameObject("SceneContext");
                context = contextObject.AddComponent<SceneContext>();
                setup(contextObject);
                // Installers the setup added are collected after it ran, in the order
                // GetComponents returns them.
                context.Installers.AddRange(contextObject.GetComponents<MonoInstaller>());
            });
            // Additive, so a project scene loaded earlier stays while later scenes are added.
            SceneManager.LoadScene(name, LoadSceneMode.Additive);
            // One frame for the load to run the builder; if it has not run, context is still null
            // and the next line throws.
            Host.RunFrame(0.02f);
            // Set after the build, not inside the builder.
            context.IsProjectContext = project;
            return context;
        }

        private static void UnloadScene(string name)
        {
            // Starts the unload and gives it one frame to finish.
            SceneManager.UnloadSceneAsync(name);
            Host.RunFrame(0.02f);
        }

        /// <summary>
        /// Fills the behaviour's empty serialized fields of objects and components, as a scene would, with children
        /// named after the fields (and the game's behaviours among them likewise).
        /// </summary>
        private static T Fill<T>(T behaviour, int depth = 0) where T : MonoBehaviour
        {
            // Walks from the runtime type up to, but not including, MonoBehaviour, so fields
            // declared in base classes are filled too. DeclaredOnly visits each field once.
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    // Abstract component types are skipped, since AddComponent cannot create them.
                    bool component = typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract;
                    // Only null fields are filled, so values set before Fill, for example by
                    // SetField, stay.
                    if ((component || field.FieldType == typeof(GameObject)) && field.GetValue(behaviour) == null)
                    {
                        var child = new GameObject(field.Name);
                        child.transform.SetParent(behaviour.transform, false);
                        // A new object holds only its Transform, so GetComponent finds one only
                        // for a Transform field; every other type is added.
                        field.SetValue(behaviour, component ? (object)(child.GetComponent(field.FieldType) ?? child.AddComponent(field.FieldType)) : child);
                        // Recurses only into behaviours from SceneContext's assembly and below
                        // depth 2, so the behaviour and two nested levels of created behaviours
                        // have their fields filled.
                        if (field.GetValue(behaviour) is MonoBehaviour part && part.GetType().Assembly == typeof(SceneContext).Assembly && depth < 2)
                        {
                            Fill(part, depth + 1);
                        }
                    }
                }
            }

            return behaviour;
        }
    }
}
