using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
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
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Installers;
using Source.Core.NeonService;
using Source.Core.Users;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.ZalbenexClientService;
using Source.Game.InputDevices;
using Source.Game.Settings;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("SBM scenes")]
    public class LoopbackTests
    {
        private const float FrameTime = 1f / 60f;
        private const int UserID = 7;

        [Fact]
        public void LoopbackButtonStartsAMatchAgainstBotsThatTheLocalPlayerPlays()
        {
            // The build's own files (Data/EntityManifest.json, the arenas in StreamingAssets), and a player with
            // no saved settings yet
            string resources = Host.ResourcesFolder, persistent = Host.PersistentDataPath;
            Host.ResourcesFolder = AppContext.BaseDirectory;
            Host.PersistentDataPath = Directory.CreateTempSubdirectory("NorviRio.LoopbackTests").FullName;
            try
            {
                // The project's services, as the Boot scene's project context installs them
                SceneContext project = null;
                LoadScene("LoopbackTests.Project", () =>
                {
                    project = NewContext(typeof(ProjectInstaller), typeof(ApplicationStateInstaller), typeof(NeonServiceInstaller),
                        typeof(ZalbenexServiceInstaller), typeof(MenuGameplayContextInstaller), typeof(UnboundInstaller));
                    // The settings assets the scene names
                    SetField(project.GetComponent<ProjectInstaller>(), "_inputDeviceSettings", ScriptableObject.CreateInstance<InputDeviceSettings>());
                    SetField(project.GetComponent<ProjectInstaller>(), "_gameSettings", ScriptableObject.CreateInstance<GameSettings>());
                    SetField(project.GetComponent<NeonServiceInstaller>(), "_neonSettings", Settings());
                });
                DiContainer container = project.Container;

                // Offline: the player signs in with no backend
                container.Resolve<UserSettingsData>().OfflineMode = true;
                container.Resolve<IUserController>();
                container.Resolve<IClientAPIService>().AuthenticateOffline(UserID, null);
                // With no backend the player plays as a new player (BootController's offline path)
                container.Resolve<IPlayerCache>().UserData = new UserData
                {
                    Profile = new ProfileData { UserID = UserID, Alias = "Player" + UserID, LevelID = 1, AvatarID = 1, PerkID = 1 },
                    Loadouts = new[] { new LoadoutData { ID = 0, PrimaryID = 1, SecondaryID = 21 } },
                    Weapons = new[] { new PlayerWeaponData { ID = 1, Amount = 1 }, new PlayerWeaponData { ID = 21, Amount = 1 } },
                    WeaponTypes = new PlayerWeaponType[0],
                };

                var joined = new List<int>();
                var granted = new List<int>();
                var spawned = new List<INetworkedEntity>();
                var states = new List<GameState>();
                IZalbenexClientService game = container.Resolve<IZalbenexClientService>();
                container.Resolve<JoinedRoomSignal>().Register((state, reader) => joined.Add(game.RoomID));
                container.Resolve<JoinRequestGrantedSignal>().Register(granted.Add);
                container.Resolve<PostEntitySpawnedSignal>().Register(spawned.Add);
                container.Resolve<GameStateChangedSignal>().Register(states.Add);
                // What the pawn's snapshots say its owner should correct to
                var corrections = new List<float>();
                container.Resolve<GameClient>().OnPreSnapshotReceived += (e, prev, next) =>
                {
                    if (next is CharacterEntityNetState s && s.IsOwner)
                        corrections.Add(s.CorrectionPosX);
                };

                // PlayView's loopback button
                container.Resolve<INeonService>().ConnectToLoopback();
                RunFrames(() => joined.Count > 0, 30);

                // The room the client joined runs a playlist of the shipped data, and its server approved the
                // client with the user data of the connect token: the user, no token (offline: a test user)
                var loopback = (ZalbenexLoopbackService)container.Resolve<IZalbenexLoopbackService>();
                GameServer server = LocalNetwork.Find(new IPEndPoint(IPAddress.Loopback, loopback.ListenPort));
                var room = (ZalbenexRoom)server.Rooms.Single(r => r.Clients.Count == 1);
                Assert.Equal(new[] { room.RoomID }, joined);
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
                RunFrames(() => granted.Count > 0 && states.Contains(GameState.Starting), 60);
                Assert.Single(granted);
                BasePlayerController player = game.LocalPlayer;
                Assert.Equal(granted[0], player.PlayerID);
                Assert.Equal(UserID, player.UserID);
                BotPlayerController bot = Assert.Single(spawned.OfType<BotPlayerController>());
                Assert.Equal(new[] { GameState.Skirmish, GameState.Starting }, states.Distinct().Take(2));

                // Picking a loadout: the local player's pawn is created on the client when the round starts
                container.Resolve<RequestLoadoutSignal>().Fire(0);
                CharacterEntity pawn = null;
                RunFrames(() => (pawn = spawned.OfType<CharacterEntity>().FirstOrDefault(c => c.IsOwner)) != null, 60 * 12);
                Assert.NotNull(pawn);
                Assert.Same(pawn, player.ControlledEntity);
                Assert.Equal(GameState.Progress, states.Last());
                RunFrames(() => spawned.Any(e => e is CharacterEntity c && c.Owner == bot), 30);
                Assert.Contains(spawned, e => e is CharacterEntity c && c.Owner == bot && !c.IsOwner);

                // Standing, then running right: the server moves the pawn, and the snapshots bring it back
                var serverPawn = (CharacterEntity)room.GameInstance.Engine.FindByID(pawn.NetworkID);
                RunFrames(() => false, 60);
                float start = serverPawn.Position.X;
                controls.Right = true;
                RunFrames(() => false, 60);
                Assert.True(serverPawn.Position.X > start + 1f, $"server pawn at {serverPawn.Position.X}, started at {start}");
                Assert.InRange(corrections.Last(), start + 1f, serverPawn.Position.X);
                Assert.InRange(pawn.Position.X, start + 1f, serverPawn.Position.X + 1f);

                container.Resolve<INeonService>().Disconnect();
                RunFrames(() => room.Clients.Count == 0, 10);
                Assert.Empty(room.Clients);
                loopback.Stop();
                SceneManager.UnloadSceneAsync("LoopbackTests.Gameplay");
                SceneManager.UnloadSceneAsync("LoopbackTests.Project");
                Host.RunFrame(FrameTime);
            }
            finally
            {
                Directory.Delete(Host.PersistentDataPath, true);
                Host.ResourcesFolder = resources;
                Host.PersistentDataPath = persistent;
            }
        }

        // The Neon settings asset: the shipped entity manifest, its entity assets (no facades: no art), a loopback key
        private static NeonSettings Settings()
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
            SetField(settings, "_loopbackPrivateKey", Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
            settings.OnAfterDeserialize();
            return settings;
        }

        private static void RunFrames(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
                Host.RunFrame(FrameTime);
        }

        private static void LoadScene(string name, Action build)
        {
            SceneManager.RegisterSceneBuilder(name, build);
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

        private static void SetField(object target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }

            throw new ArgumentException(field);
        }

        /// <summary>What the client service takes from the cozy bar's installer (whose bar is a prefab: no art here).</summary>
        public sealed class UnboundInstaller : MonoInstaller
        {
            public override void InstallBindings(IContainer container)
            {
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
                DelayInject<IInputDevice, IZalbenexClientService>();
            }
        }

        // The local player's controls: running right or standing still.
        private sealed class Controls : IInputDevice
        {
            public bool Right;
            public bool IsControllerConnected => false;
            public float Angle => 0f;
            public bool IsFiring => false;
            public PlayerInputState GetInput() => new PlayerInputState { MoveRight = Right };
        }
    }
}
