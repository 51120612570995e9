using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Security.Cryptography;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.Server;
using NeonUnityClient;
using Newtonsoft.Json.Linq;
using NorviRio.Core;
using NorviRio.Data;
using NorviRio.Server;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Installers;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Installers;
using Source.Core.NeonService;
using Source.Core.Tweens;
using Source.Core.Users;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.ZalbenexClientService;
using Source.Game.InputDevices;
using Source.Game.Settings;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Gameplay.Reconnect;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestFields;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time; these change Host's global folders and
    /// load scenes.
    /// </summary>
    [Collection("SBM scenes")]
    public class LoopbackTests
    {
        /// <summary>
        /// One frame at 60 per second: a budget of 60 frames is one second of game time.
        /// </summary>
        private const float FrameTime = 1f / 60f;
        private const int UserID = 7;

        [Fact]
        public void LoopbackButtonStartsAMatchAgainstBotsThatTheLocalPlayerPlays()
        {
            // The build's own files (Data/EntityManifest.json, the arenas in StreamingAssets), and a player with
            // no saved settings yet
            string resources = Host.ResourcesFolder, persistent = Host.PersistentDataPath;
            // Host's folders are global; the finally block restores both.
            Host.ResourcesFolder = AppContext.BaseDirectory;
            Host.PersistentDataPath = Directory.CreateTempSubdirectory("NorviRio.LoopbackTests").FullName;
            try
            {
                // The project's services, as the Boot scene's project context installs them
                SceneContext project = null;
                // `project` is assigned by the builder, which runs as the scene loads.
                LoadScene("LoopbackTests.Project", () =>
                {
                    project = NewContext(typeof(ProjectInstaller), typeof(ApplicationStateInstaller), typeof(NeonServiceInstaller),
                        typeof(ZalbenexServiceInstaller), typeof(MenuGameplayContextInstaller), typeof(UnboundInstaller));
                    // The settings assets the scene names
                    SetField(project.GetComponent<ProjectInstaller>(), "_inputDeviceSettings", ScriptableObject.CreateInstance<InputDeviceSettings>());
                    // The settings are set by field name, so these strings must match the
                    // installers' private fields.
                    SetField(project.GetComponent<ProjectInstaller>(), "_gameSettings", ScriptableObject.CreateInstance<GameSettings>());
                    SetField(project.GetComponent<NeonServiceInstaller>(), "_neonSettings", Settings());
                });
                DiContainer container = project.Container;

                // Offline: the player signs in with no backend
                container.Resolve<UserSettingsData>().OfflineMode = true;
                // Resolved before the offline sign-in, so it exists when that sign-in happens.
                container.Resolve<IUserController>();
                container.Resolve<IClientAPIService>().AuthenticateOffline(UserID, null);
                // With no backend the player plays as the settings' last player (BootController's offline path), an administrator
                container.Resolve<IPlayerCache>().UserData = new UserData
                {
                    Profile = new ProfileData { UserID = UserID, Alias = "Player" + UserID, LevelID = 1, AvatarID = 1, PerkID = 1, IsAdmin = true },
                    Loadouts = new[] { new LoadoutData { ID = 0, PrimaryID = 1, SecondaryID = 21 } },
                    Weapons = new[] { new PlayerWeaponData { ID = 1, Amount = 1 }, new PlayerWeaponData { ID = 21, Amount = 1 } },
                    WeaponTypes = new PlayerWeaponType[0],
                };

                var joined = new List<int>();
                var granted = new List<int>();
                var spawned = new List<INetworkedEntity>();
                var states = new List<GameState>();
                IZalbenexClientService game = container.Resolve<IZalbenexClientService>();
                // The room ID is read at the moment of joining.
                container.Resolve<JoinedRoomSignal>().Register((state, reader) => joined.Add(game.RoomID));
                container.Resolve<JoinRequestGrantedSignal>().Register(granted.Add);
                container.Resolve<PostEntitySpawnedSignal>().Register(spawned.Add);
                container.Resolve<GameStateChangedSignal>().Register(states.Add);
                // What the pawn's snapshots say its owner should correct to
                var corrections = new List<float>();
                // Only the owner's snapshots count; the last correction is checked against the
                // server's position below.
                container.Resolve<GameClient>().OnPreSnapshotReceived += (e, prev, next) =>
                {
                    if (next is CharacterEntityNetState s && s.IsOwner)
                        corrections.Add(s.CorrectionPosX);
                };

                // PlayView's loopback button
                container.Resolve<INeonService>().ConnectToLoopback();
                // RunFrames stops at the budget without failing; the asserts after it decide.
                RunFrames(() => joined.Count > 0, 30);

                // The room the client joined runs a playlist of the shipped data, and its server approved the
                // client with the user data of the connect token: the user, no token (offline: a test user)
                var loopback = (ZalbenexLoopbackService)container.Resolve<IZalbenexLoopbackService>();
                // The loopback server is found by its listen port on the loopback address.
                GameServer server = LocalNetwork.Find(new IPEndPoint(IPAddress.Loopback, loopback.ListenPort));
                // Single throws unless exactly one room has exactly one client.
                var room = (ZalbenexRoom)server.Rooms.Single(r => r.Clients.Count == 1);
                Assert.Equal(new[] { room.RoomID }, joined);
                // The playlist's key must be among the visible playlists of the shipped data.
                Assert.Contains(room.GameInstance.Playlist.Key, new DataService().Playlists.Where(p => p.IsVisible).Select(p => p.Key));
                ServerUser user = room.GameServer.GetUserData(room.Clients[0]);
                Assert.Equal(UserID, user.Data.UserID);
                Assert.Equal("Player" + UserID, user.Data.Alias);

                // The gameplay scene hands the player's controls to the client service
                var controls = new Controls();
                LoadScene("LoopbackTests.Gameplay", () =>
                {
                    SceneContext gameplay = NewContext(typeof(InputInstaller));
                    gameplay.ParentContext = project;
                    gameplay.GetComponent<InputInstaller>().Device = controls;
                });

                // Joining the match: a bot makes up the playlist's minimum of players, and the round starts
                container.Resolve<RequestJoinSignal>().Fire(GameTeam.None);
                // At most 60 frames, one second of game time.
                RunFrames(() => granted.Count > 0 && states.Contains(GameState.Starting), 60);
                Assert.Single(granted);
                BasePlayerController player = game.LocalPlayer;
                Assert.Equal(granted[0], player.PlayerID);
                Assert.Equal(UserID, player.UserID);
                BotPlayerController bot = Assert.Single(spawned.OfType<BotPlayerController>());
                // Distinct keeps first occurrences in order, so the first two states seen must be
                // Skirmish, then Starting.
                Assert.Equal(new[] { GameState.Skirmish, GameState.Starting }, states.Distinct().Take(2));

                // Picking a loadout: the local player's pawn is created on the client when the round starts
                container.Resolve<RequestLoadoutSignal>().Fire(0);
                CharacterEntity pawn = null;
                // 60 * 12 = 720 frames, twelve seconds. The lambda assigns `pawn` as it checks.
                RunFrames(() => (pawn = spawned.OfType<CharacterEntity>().FirstOrDefault(c => c.IsOwner)) != null, 60 * 12);
                Assert.NotNull(pawn);
                Assert.Same(pawn, player.ControlledEntity);
                Assert.Equal(GameState.Progress, states.Last());
                // The bot's pawn may spawn a few frames after the player's.
                RunFrames(() => spawned.Any(e => e is CharacterEntity c && c.Owner == bot), 30);
                Assert.Contains(spawned, e => e is CharacterEntity c && c.Owner == bot && !c.IsOwner);

                // The bot stands still (the debug menu's line): its shots would push the pawn
                container.Resolve<SendChatMessageSignal>().Fire("/sv_bot_difficulty still");

                // Standing, then running right: the server moves the pawn, and the snapshots bring it back
                var serverPawn = (CharacterEntity)room.GameInstance.Engine.FindByID(pawn.NetworkID);
                // A second standing still lets the pawn settle before the start is measured.
                RunFrames(() => false, 60);
                float start = serverPawn.Position.X;
                controls.Right = true;
                RunFrames(() => false, 60);
                // More than one unit in 60 frames of running.
                Assert.True(serverPawn.Position.X > start + 1f, $"server pawn at {serverPawn.Position.X}, started at {start}");
                // The 0.00001 allows for float rounding when the correction equals the server's
                // position.
                Assert.InRange(corrections.Last(), start + 1f, serverPawn.Position.X + 0.00001f);
                // The client's pawn may lead the server's by up to one unit.
                Assert.InRange(pawn.Position.X, start + 1f, serverPawn.Position.X + 1f);

                // Running left, then letting go: the pawn stops on the flat floor (no slope to slide down)
                controls.Right = false;
                controls.Left = true;
                // 30 frames left, 60 to come to rest, then 60 more that must not move it.
                RunFrames(() => false, 30);
                controls.Left = false;
                RunFrames(() => false, 60);
                float stopped = serverPawn.Position.X;
                RunFrames(() => false, 60);
                // Equal to two decimal places.
                Assert.Equal(stopped, serverPawn.Position.X, 2);

                // The debug menu's line, sent as chat, runs on the administrator's own server: a second bot comes
                container.Resolve<SendChatMessageSignal>().Fire("/sv_add_bot 1");
                RunFrames(() => spawned.OfType<BotPlayerController>().Count() > 1, 30);
                Assert.Equal(2, spawned.OfType<BotPlayerController>().Count());

                container.Resolve<INeonService>().Disconnect();
                // The server drops the client within ten frames.
                RunFrames(() => room.Clients.Count == 0, 10);
                Assert.Empty(room.Clients);
                loopback.Stop();
                // Unloading is asynchronous; the frame below lets it proceed.
                SceneManager.UnloadSceneAsync("LoopbackTests.Gameplay");
                SceneManager.UnloadSceneAsync("LoopbackTests.Project");
                Host.RunFrame(FrameTime);
            }
            finally
            {
                // This runs before the path is restored, so it deletes the temporary folder, even
                // when an assert failed.
                Directory.Delete(Host.PersistentDataPath, true);
                Host.ResourcesFolder = resources;
                Host.PersistentDataPath = persistent;
            }
        }

        [Fact]
        public void CustomGameOnTheOverrideServerInAnotherProcessIsCreatedAsChosenAndTheClientReconnectsWhenTheServerEnds()
        {
            // example/Server and the client read one resources folder: the build's data, the Neon settings, and
            // build settings naming the backend and the server's address (a free port), which the client overrides
            string resources = Host.ResourcesFolder, persistent = Host.PersistentDataPath;
            (string folder, int port) = ServerResources("NorviRio.DedicatedServer");
            using var backend = new WebServiceTests.Backend();
            File.WriteAllText(Path.Combine(folder, "BuildSettings.json"), "{\"APISettings\":{\"ServerURL\":\"" + backend.URL + "\",\"ServerKey\":\"k\",\"GameVersion\":1},"
                + "\"ServerSettings\":{\"ServerIPv4\":\"127.0.0.1\",\"ServerPort\":" + port + ",\"OverrideServer\":true}}");
            Host.ResourcesFolder = folder;
            Host.PersistentDataPath = Path.Combine(folder, "persistent");

            // The server runs unauthenticated (the backend is down), then the backend knows the user
            using var server = StartServer(backend, folder);
            try
            {
                SceneContext project = null;
                LoadScene("DedicatedServer.Project", () =>
                {
                    project = NewContext(typeof(ProjectInstaller), typeof(ApplicationStateInstaller), typeof(NeonServiceInstaller),
                        typeof(ZalbenexServiceInstaller), typeof(MenuGameplayContextInstaller), typeof(UnboundInstaller));
                    SetField(project.GetComponent<ProjectInstaller>(), "_inputDeviceSettings", ScriptableObject.CreateInstance<InputDeviceSettings>());
                    SetField(project.GetComponent<ProjectInstaller>(), "_gameSettings", ScriptableObject.CreateInstance<GameSettings>());
                    // The client takes the folder's shipped loopback key and protocol ID, so the
                    // server in the other process can read the tokens it writes.
                    SetField(project.GetComponent<NeonServiceInstaller>(), "_neonSettings", Settings(JObject.Parse(File.ReadAllText(Path.Combine(folder, "NeonSettings.json")))));
                });
                DiContainer container = project.Container;
                container.Resolve<IUserController>();
                container.Resolve<IClientAPIService>().AuthenticateOffline(UserID, null);
                var joined = new List<int>();
                var spawned = new List<INetworkedEntity>();
                int reconnecting = 0;
                // Only the number of joins matters here.
                container.Resolve<JoinedRoomSignal>().Register((state, reader) => joined.Add(1));
                container.Resolve<PostEntitySpawnedSignal>().Register(spawned.Add);
                container.Resolve<ReconnectingSignal>().Register(() => reconnecting++);

                // A team deathmatch on Skyline: the token the client writes is read by the server as written
                container.Resolve<INeonService>().CreateCustomGame(Region.NA, new CustomGameParameters { GameModeID = 2, MapID = 2, MaxPlayerCount = 4, AllowSpectators = true }, null);
                // Up to 20 seconds of real time, because the server runs in another process.
                RunRealTime(() => joined.Count > 0 && spawned.OfType<GameModeTDM>().Any(), 20);
                Assert.Single(joined);
                Assert.Contains(spawned, e => e is GameModeTDM);
                // The server's last user check carries the token the client wrote; signed in
                // offline, that token is "offline".
                JObject auth = JObject.Parse(backend.Requests.Last(r => r.Path.EndsWith("/server/users/authenticate")).Body);
                Assert.Equal("offline", (string)auth.SelectToken("data[0].auth.user_token"));

                // The server's process ends: the client notices and tries to reconnect (the reconnect dialog)
                server.Kill();
                RunRealTime(() => reconnecting > 0, 10);
                // Exactly one reconnect within the ten seconds.
                Assert.Equal(1, reconnecting);
                SceneManager.UnloadSceneAsync("DedicatedServer.Project");
                Host.RunFrame(FrameTime);
            }
            finally
            {
                // The server may already have been killed above.
                if (!server.HasExited)
                    server.Kill();
                Host.ResourcesFolder = resources;
                Host.PersistentDataPath = persistent;
                // Deleted last, after Host no longer points into it.
                Directory.Delete(folder, true);
            }
        }

        // Online, example/Boot on the override server in another process: once that process is killed and started again within
        // the token's time, the client is back in a new room, whose join button shows; the player joins it, picks a loadout and
        // plays there (the pad moves the pawn), its mode on the scoreboard's header
        [Fact]
        public void AfterTheServerIsKilledAndStartedAgainThePlayerJoinsTheNewRoomPicksALoadoutAndPlays()
        {
            // The server's and the client's resources: the build's files and settings, and build settings naming the backend and
            // the server's address (a free port), which the client overrides for quick play
            (string folder, int port) = ServerResources("NorviRio.Reconnect");
            using var backend = new WebServiceTests.Backend();
            File.WriteAllText(Path.Combine(folder, "BuildSettings.json"), "{\"APISettings\":{\"ServerURL\":\"" + backend.URL + "\",\"ServerKey\":\"k\",\"GameVersion\":1},"
                + "\"ServerSettings\":{\"ServerIPv4\":\"127.0.0.1\",\"ServerPort\":" + port + ",\"OverrideServer\":true},"
                + "\"FeatureSettings\":{\"PlayButton\":true,\"QuickPlay\":true}}");
            string data = Path.Combine(folder, "device");
            Directory.CreateDirectory(data);
            // The boot reads these saved settings from its data folder: offline mode and the last
            // user, 7, "Ann".
            File.WriteAllText(Path.Combine(data, "UserSettings.dat"), "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"alias\":\"Ann\"," +
                "\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1},\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}," +
                "{\"id\":21,\"amount\":1}],\"weapon_types\":[],\"friends\":[],\"inbox\":[]}}");

            // Not a using declaration: it is replaced after the kill, and the finally block
            // disposes whichever process is current.
            System.Diagnostics.Process server = StartServer(backend, folder);
            using var boot = StartBoot(data, folder);
            // Both redirected streams are drained while the boot runs, so a full pipe never blocks
            // it.
            var output = boot.StandardOutput.ReadToEndAsync();
            var errors = boot.StandardError.ReadToEndAsync();
            try
            {
                // Quick play, the join button and a loadout, each given real time; then the server's process is killed
                Live(boot, 10, "frames 60", "click guestLoginButton");
                Live(boot, 30, "click quickplayButton");
                Live(boot, 4, "click JoinButtonView/pressedButton");
                Live(boot, 24, "click LoadoutSlotView/slotButton");
                // Screens, split on "--- screen": [1] here, [2] and [3] after the restart, [4]
                // after the stick moves left. [0] is the output before the first screen.
                Live(boot, 0, "screen");
                server.Kill();
                // The old process is gone before a new one starts on the same port from the build
                // settings.
                server.WaitForExit();
                server.Dispose();
                // StartServer queues the 503 and the user check again.
                server = StartServer(backend, folder);
                Live(boot, 20);
                Live(boot, 4, "screen", "click JoinButtonView/pressedButton");
                Live(boot, 30, "click LoadoutSlotView/slotButton");
                Live(boot, 4, "screen", "pad connect", "pad stick left -1 0");
                Live(boot, 0, "pad stick left 0 0", "screen", "quit");
                // Sixty seconds, in milliseconds.
                Assert.True(boot.WaitForExit(60000));
                string[] screens = output.Result.Split("--- screen");

                Assert.Contains("camera following PawnFacade(Clone)", screens[1]);
                Assert.Matches("JoinButtonView: JoinButtonView\n  pressedButton: button\n", screens[2]);
                Assert.Contains("camera following PawnFacade(Clone)", screens[3]);
                Assert.Matches("clockText: text \"7:[0-9]{2}\"", screens[3]);
                Assert.Contains("gameMode: text \"FREE FOR ALL\"", screens[3]);
                // Moving the stick left lowers the pawn's x by more than one unit.
                Assert.True(PawnX(screens[4]) < PawnX(screens[3]) - 1f, screens[3] + screens[4]);
                Assert.DoesNotContain("No local player assigned", errors.Result);
                Assert.DoesNotContain("[Exception]", errors.Result);
            }
            finally
            {
                if (!boot.HasExited)
                    boot.Kill();
                if (!server.HasExited)
                    server.Kill();
                server.Dispose();
                Directory.Delete(folder, true);
            }
        }

        // Online, the custom game create screen: the backend's connect token for a new custom game names the server in another
        // process; once the game is created, the friend toggled on is invited and the one toggled on and off again is not
        [Fact]
        public void TheCreateScreenInvitesOnlyTheFriendsStillToggledOnceItsGameIsCreated()
        {
            (string folder, int port) = ServerResources("NorviRio.Invites");
            using var backend = new WebServiceTests.Backend();
            // No OverrideServer here: the client reaches the server the connect token names.
            File.WriteAllText(Path.Combine(folder, "BuildSettings.json"), "{\"APISettings\":{\"APIURL\":\"" + backend.URL + "\",\"ServerURL\":\"" + backend.URL
                + "\",\"ServerKey\":\"k\",\"GameVersion\":1},\"ServerSettings\":{\"ServerIPv4\":\"127.0.0.1\",\"ServerPort\":" + port + "},"
                + "\"FeatureSettings\":{\"PlayButton\":true,\"CustomGames\":true}}");
            string data = Path.Combine(folder, "device");
            Directory.CreateDirectory(data);

            using System.Diagnostics.Process server = StartServer(backend, folder);
            // The player's login and data (friends Bo and Cy, online) answer the client's requests; the server's, the user check;
            // the game's creation, a token for a new custom game (room -2: free for all on Foundry, two players, spectators)
            backend.Answer("/server/users/authenticate", 200, ServerUsers);
            backend.Answer(200, "{\"success\":true,\"data\":{\"auth\":{\"user_id\":7,\"user_token\":\"tok-7\"},\"current_time\":1700000000," +
                "\"profile\":{\"user_id\":7,\"alias\":\"Ann\",\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1},\"friends\":[{\"user_id\":9,\"alias\":\"Bo\"}," +
                "{\"user_id\":11,\"alias\":\"Cy\"}],\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}]," +
                "\"weapon_types\":[],\"friend_presence\":[{\"user_id\":9},{\"user_id\":11}],\"clan_member_presence\":[],\"inbox\":[]}}");
            JObject neon = JObject.Parse(File.ReadAllText(Path.Combine(folder, "NeonSettings.json")));
            // Signed with the shipped protocol ID and loopback key, so the server in the other
            // process accepts it.
            byte[] token = ServerJobTests.ConnectToken((ulong)neon["_protocolID"], Convert.FromBase64String((string)neon["_loopbackPrivateKey"]), 7, "tok-7", port, -2,
                1, 1, 2, 0, 1);
            backend.Answer("/game/create", 200, "{\"success\":true,\"data\":\"" + Convert.ToBase64String(token) + "\"}");
            using var boot = StartBoot(data, folder);
            var output = boot.StandardOutput.ReadToEndAsync();
            try
            {
                Live(boot, 10, "frames 60", "click guestLoginButton");
                // Invite button #1 is toggled on and off again; #2 is toggled on once.
                Live(boot, 2, "click customGamesButton", "frames 60", "click inviteButton#1", "frames 10", "click inviteButton#1", "frames 10", "click inviteButton#2",
                    "frames 10", "screen");
                Live(boot, 30, "click createGameButton");
                Live(boot, 0, "quit");
                Assert.True(boot.WaitForExit(60000));

                // Bo's entry is followed, two lines later, by its invite button.
                Assert.Matches("  nameText: text \"Bo\"\n(.*\n){2}  inviteButton: button\n", output.Result);
                // Single requires exactly one invite request.
                JObject invite = JObject.Parse(backend.Requests.Single(r => r.Path == "/friend/game/invite").Body);
                // Only Cy, 11, was still toggled on; Bo, 9, was toggled off.
                Assert.Equal(new[] { 11 }, invite["data"]["friend_ids"].Values<int>());
            }
            finally
            {
                if (!boot.HasExited)
                    boot.Kill();
                if (!server.HasExited)
                    server.Kill();
                Directory.Delete(folder, true);
            }
        }

        // Online (the backend stand-in), Ann opens the inbox, asks Bobby to be friends, and plays a custom game on example/Server (her
        // build makes its connect tokens), which she quits; back in the menus, with the inbox open again, Bobby accepts: the inbox
        // shows it as it comes, and no exception is logged
        [Fact]
        public void AFriendsAcceptShowsLiveInTheInboxAfterACustomGamePlayedAndQuit()
        {
            (string folder, int port) = ServerResources("NorviRio.Inbox");
            using var backend = new MenuPiecesJobTests.StandIn();
            JObject bo = backend.NewPlayer("bo", "Bobby");
            File.WriteAllText(Path.Combine(folder, "BuildSettings.json"), "{\"APISettings\":{\"APIURL\":\"" + backend.URL + "\",\"ServerURL\":\"" + backend.URL
                + "\",\"ServerKey\":\"local-server-key\",\"GameVersion\":1},\"ServerSettings\":{\"ServerIPv4\":\"127.0.0.1\",\"ServerPort\":" + port
                + ",\"OverrideServer\":true},\"FeatureSettings\":{\"PlayButton\":true,\"OmniMenu\":true,\"CustomGames\":true}}");
            string data = Path.Combine(folder, "device");
            Directory.CreateDirectory(data);
            using System.Diagnostics.Process server = StartServer(folder);
            using var boot = StartBoot(data, folder);
            var output = boot.StandardOutput.ReadToEndAsync();
            var log = boot.StandardError.ReadToEndAsync();
            try
            {
                // No steps, so no sleeps; the WaitFor below holds until the backend has the friend
                // request.
                Live(boot, 0, "frames 60", "click guestLoginButton", "frames 3000", "type aliasInput Ann", "click confirmButton", "frames 600",
                    "click OmniNavButton:Inbox", "frames 30", "click OmniNavButton:Friends", "frames 60", "click FriendList/addFriendButton", "frames 5",
                    "type inputField Bobby", "click searchButton", "frames 300", "click friendEntry/addFriendButton", "frames 3000", "click backButton",
                    "frames 60", "click OmniNavButton:Inbox", "frames 30", "click customGamesButton", "frames 60");
                backend.WaitFor("POST /friend/1/add");
                Live(boot, 30, "click createGameButton");
                Live(boot, 4, "click JoinButtonView/pressedButton");
                Live(boot, 20, "click LoadoutSlotView/slotButton");
                Live(boot, 20, "click scoreboardButton", "frames 10", "click quitButton", "frames 10", "click okButton");
                // Waits until the server reports the player gone, so the game is over before the
                // inbox reopens.
                backend.WaitFor("POST /server/users/disconnect");
                Live(boot, 2, "click OmniNavButton:Inbox", "frames 30");
                // Bobby accepts with his own auth, while Ann's inbox is open.
                backend.Post("/friend/2/request/accept", new JObject { ["auth"] = bo });
                Live(boot, 10);
                Live(boot, 0, "screen", "quit");
                Assert.True(boot.WaitForExit(60000));

                Assert.Contains("Requesting loadout: 0", output.Result);
                Assert.Contains("Switched scenes: Old: Gameplay New: Menus", output.Result);
                // Only the last screen counts.
                string inbox = output.Result.Substring(output.Result.LastIndexOf("--- screen"));
                Assert.Contains("messageText: text \"Bobby accepted your friend request\"", inbox);
                Assert.DoesNotContain("[Exception]", log.Result);
            }
            finally
            {
                if (!boot.HasExited)
                    boot.Kill();
                if (!server.HasExited)
                    server.Kill();
                Directory.Delete(folder, true);
            }
        }

        // example/Boot on the data and resources folders, its input and output redirected
        private static System.Diagnostics.Process StartBoot(string data, string folder)
        {
            var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "Boot.dll"), "--data", data, "--resources", folder })
                start.ArgumentList.Add(argument);
            return System.Diagnostics.Process.Start(start);
        }

        // The x of the first pawn that the camera follows (the player's)
        private static float PawnX(string screen)
        {
            // The first match is the player's pawn. InvariantCulture parses "." as the decimal
            // point. With no match the group is empty and the parse throws.
            return float.Parse(System.Text.RegularExpressions.Regex.Match(screen, "camera following PawnFacade\\(Clone\\) at \\((-?[0-9.]+),").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // A resources folder for example/Server and the client: the build's data, arenas, visual data and settings assets; and
        // a free port for the server
        private static (string Folder, int Port) ServerResources(string name)
        {
            string folder = Directory.CreateTempSubdirectory(name).FullName;
            // && binds tighter than ||, so the .json conditions apply only to files directly in
            // the base directory, not to those under Data, StreamingAssets or VisualData.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories).Where(f => f.Contains("/Data/") ||
                f.Contains("/StreamingAssets/") || f.Contains("/VisualData/") || Path.GetDirectoryName(f) == AppContext.BaseDirectory.TrimEnd('/') &&
                f.EndsWith(".json") && !f.Contains(".deps.") && !f.Contains(".runtimeconfig.") && !f.Contains("xunit")))
            {
                string copy = Path.Combine(folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Port 0 makes the system pick a free port; the listener is stopped so the server can
            // bind it.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return (folder, port);
        }

        // The backend's user check: user 7
        private const string ServerUsers = "{\"success\":true,\"data\":[{\"user_id\":7,\"alias\":\"Ann\",\"level_id\":1,\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1,"
            + "\"directive_ids\":[0,0,0],\"loadout\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21},{\"id\":1,\"primary_id\":1,\"secondary_id\":21},"
            + "{\"id\":2,\"primary_id\":1,\"secondary_id\":21}]}]}";

        // example/Server on the resources folder: unauthenticated (the backend is down as it starts), then the backend knows user 7
        private static System.Diagnostics.Process StartServer(WebServiceTests.Backend backend, string folder)
        {
            // Queued before the process starts, so the server's first user check fails; the 200
            // queued after it answers the next one.
            backend.Answer(503, "{\"success\":false,\"error\":{\"code\":503,\"message\":\"down\"}}");
            System.Diagnostics.Process server = StartServer(folder);
            backend.Answer(200, ServerUsers);
            return server;
        }

        // example/Server on the resources folder, once it has started
        private static System.Diagnostics.Process StartServer(string folder)
        {
            var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
            start.ArgumentList.Add("--resources");
            start.ArgumentList.Add(folder);
            var server = System.Diagnostics.Process.Start(start);
            // At end of stream ReadLine returns null; `?.` then gives null, which is != false, so
            // the wait ends rather than spinning out the 30000 ms.
            Assert.True(SpinWait.SpinUntil(() => server.StandardOutput.ReadLine()?.Contains("Server started!") != false, 30000));
            // The rest of the output is drained so the server never blocks on a full pipe.
            _ = server.StandardOutput.ReadToEndAsync();
            _ = server.StandardError.ReadToEndAsync();
            return server;
        }

        // Sends example/Boot the commands, then half-second steps of 30 frames, so that real time passes as the frames run
        private static void Live(System.Diagnostics.Process boot, int steps, params string[] commands)
        {
            // Commands first, then `steps` times "frames 30". For example, (boot, 4, "screen")
            // sends a screen, then four half-second steps, two seconds in all.
            foreach (string command in commands.Concat(Enumerable.Repeat("frames 30", steps)))
            {
                boot.StandardInput.WriteLine(command);
                boot.StandardInput.Flush();
                // Any "frames 30", including one passed as a command, is followed by half a second
                // of real time.
                if (command == "frames 30")
                    Thread.Sleep(500);
            }
        }

        [Fact]
        public void TheReconnectDialogShowsWhileTheClientReconnectsAndIsGoneOnceItIsBack()
        {
            // The Gameplay scene's dialog and its controller, on the signals NeonService fires
            var popUp = new GameObject("popUp", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<ReconnectDialog>();
            var group = popUp.GetComponent<CanvasGroup>();
            SetField(popUp, "_canvasGroup", group);
            popUp.ScaleTween = new Vector3Tweener();
            popUp.Fade = new FloatTweener();
            popUp.PositionTween = new Vector3Tweener();
            popUp.Initialize();
            var reconnecting = new ReconnectingSignal();
            var reconnected = new ReconnectedSignal();
            new ReconnectController(new SBMLog("ReconnectController"), popUp, reconnecting, reconnected, new DisconnectedSignal());

            reconnecting.Fire();
            // Nothing in a scene ticks the dialog here, so each frame ticks it by hand.
            RunFrames(() => { popUp.Tick(); return false; }, 60);
            // After a second, the fade in is complete.
            Assert.Equal(1f, group.alpha);
            reconnected.Fire();
            RunFrames(() => { popUp.Tick(); return false; }, 60);
            Assert.Equal(0f, group.alpha);
            UnityEngine.Object.Destroy(popUp.gameObject);
        }

        // Frames for up to the given seconds of real time, while another process answers
        private static void RunRealTime(Func<bool> done, double seconds)
        {
            // Frames always advance by FrameTime; the five-millisecond sleeps give the other
            // process real time to answer.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                Host.RunFrame(FrameTime);
                Thread.Sleep(5);
            }
        }

        // The Neon settings asset: the shipped entity manifest, its entity assets (no facades: no art), a loopback key
        private static NeonSettings Settings(JObject shipped = null)
        {
            var settings = ScriptableObject.CreateInstance<NeonSettings>();
            var manifest = Resources.Load<TextAsset>("Data/EntityManifest");
            SetField(settings, "_entityManifestFile", manifest);
            var assets = ScriptableObject.CreateInstance<EntityManifest>();
            assets.Entities = JArray.Parse(manifest.text).Select(e =>
            {
                var asset = ScriptableObject.CreateInstance<EntityAsset>();
                asset.name = (string)e["Name"];
                asset.EntityGUID = (string)e["EntityGUID"];
                asset.TypeName = (string)e["TypeName"];
                asset.SerializedInfo = (string)e["SerializedInfo"];
                return asset;
            }).ToArray();
            SetField(settings, "_entityManifestAsset", assets);
            // The shipped key and protocol ID when given; otherwise a random 32-byte key and
            // protocol ID 0.
            SetField(settings, "_loopbackPrivateKey", (string)shipped?["_loopbackPrivateKey"] ?? Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
            SetField(settings, "_protocolID", (ulong?)shipped?["_protocolID"] ?? 0UL);
            // Called by hand, so the settings process the fields just set, as after loading an
            // asset.
            settings.OnAfterDeserialize();
            return settings;
        }

        private static void RunFrames(Func<bool> done, int maxFrames)
        {
            // Stops at `maxFrames` without failing; the callers assert afterwards.
            for (int i = 0; i < maxFrames && !done(); i++)
                Host.RunFrame(FrameTime);
        }

        private static void LoadScene(string name, Action build)
        {
            SceneManager.RegisterSceneBuilder(name, build);
            // Loaded additively, so the scenes already loaded stay; the frame after it runs the
            // builder.
            SceneManager.LoadScene(name, LoadSceneMode.Additive);
            Host.RunFrame(FrameTime);
        }

        private static SceneContext NewContext(params Type[] installers)
        {
            var gameObject = new GameObject("SceneContext");
            var context = gameObject.AddComponent<SceneContext>();
            foreach (Type type in installers)
                context.Installers.Add((MonoInstaller)gameObject.AddComponent(type));
            return context;
        }

        /// <summary>What the client service takes from the cozy bar's installer (whose bar is a prefab: no art here).</summary>
        public sealed class UnboundInstaller : MonoInstaller
        {
            public override void InstallBindings(IContainer container)
            {
                // Only the signal is bound; the bar itself is a prefab.
                container.BindSelf<CozyBarPressedSignal>();
            }
        }

        /// <summary>The gameplay scene's input: the device, delay-injected into the client service.</summary>
        public sealed class InputInstaller : DelayInstaller
        {
            public IInputDevice Device;

            public override void InstallBindings(IContainer container)
            {
                container.Bind<IInputDevice>().AsSingle(Device);
            }

            private void Start()
            {
                // Injected in Start, after the scene's bindings are installed.
                DelayInject<IInputDevice, IZalbenexClientService>();
            }
        }

        // The local player's controls: running right or left, or standing still.
        private sealed class Controls : IInputDevice
        {
            public bool Right, Left;
            public bool IsControllerConnected => false;
            public float Angle => 0f;
            /// <summary>
            /// Never firing: the player's shots play no part in these tests.
            /// </summary>
            public bool IsFiring => false;
            public PlayerInputState GetInput() => new PlayerInputState { MoveRight = Right, MoveLeft = Left };
        }
    }
}
