using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Installers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Boot
{
    /// <summary>
    /// What each of the game's scenes holds, and the builders that make it when the scene loads: a scene context
    /// with the scene's installers, the scene's views under it, and placeholders for their serialized fields.
    /// The Boot scene also holds the project context (kept across scene loads) with the project-wide installers.
    /// </summary>
    internal static class Scenes
    {
        public const string Boot = "Boot";
        public const string Menus = "Menus";
        public const string Gameplay = "Gameplay";
        public const string Transition = "Transition";

        private static readonly string[] ProjectInstallers =
        {
            "ProjectInstaller", "AudioServiceInstaller", "NeonServiceInstaller", "ZalbenexServiceInstaller",
            "ApplicationStateInstaller", "PlatformInstaller", "PurchasingServiceInstaller", "MessageBoxInstaller",
            "OtherMenuInstaller", "SignalInstaller", "DebugMenuInstaller", "NetworkMonitorGraphInstaller",
            "CozyBarInstaller", "ProjectAtlasInstaller", "VisualDataInstaller", "CurrencyInstaller",
            "CustomColorInstaller", "EventSystemInstaller", "BitMaskInstaller",
            "MenuGameplayContextInstaller", "ChatMenuInstaller", "VisualEffectInstaller"
        };

        private static readonly Dictionary<string, string[]> SceneInstallers = new Dictionary<string, string[]>
        {
            [Boot] = new[] { "BootInstaller" },
            [Menus] = new[]
            {
                "MenusInstaller", "MenuContextInstaller", "MenuEventInstaller", "PlayPanelInstaller", "OmniMenuInstaller",
                "LobbyInstaller", "ClanEntryFactoryInstaller", "ClanRosterEntryFactoryInstaller",
                "FriendInviteFactoryInstaller", "CoinFactoryInstaller", "ValidRenderAreaInstaller", "SettingsUIInstaller",
                "PhotographerInstaller"
            },
            [Gameplay] = new[]
            {
                "GameplayInstaller", "GameplaySceneSignalInstaller", "GameplayUISignalInstaller",
                "InputDeviceInstaller", "CameraInstaller", "SceneCameraInstaller", "SBMScreenRectInstaller", "LightInstaller", "OptimizerInstaller",
                "MeshCombinerInstaller", "PropRendererInstaller", "SpawnControllerInstaller",
                "BloodSpurtInstaller", "RagdollBloodInstaller", "DustParticleInstaller", "PickupVisualServiceInstaller",
                "PowerupViewInstaller", "TrajectoryInstaller", "ProjectileTrailInstaller", "LaserSightInstaller",
                "DamageNumberInstaller", "TextPopupFactoryInstaller", "GlobalNotificationInstaller",
                "AwardManagerInstaller", "CountdownTimerInstaller", "BountyIndicatorInstaller", "XPCoinInstaller",
                "EdgeIndicatorInstaller", "PlayerCardInstaller", "InGameMenuInstaller", "InGameRespawnInstaller",
                "ReconnectInstaller", "GameplayAtlasInstaller", "GamePhotographerInstaller"
            },
            [Transition] = new string[0]
        };

        /// <summary>
        /// The views a scene holds besides those its installers' fields name; "Type:Value" is a view whose enum field
        /// is set to that value in the scene (a nav button's screen).
        /// </summary>
        private static readonly Dictionary<string, string[]> SceneViews = new Dictionary<string, string[]>
        {
            [Boot] = new[] { "BootView" },
            [Menus] = new[]
            {
                "PlayView", "MenusNavButton:Home", "MenusNavButton:Armory", "MenusNavButton:Store", "MenusNavButton:Profile",
                "MenusNavButton:Clan", "MenusNavButton:Settings", "MenusBackButton"
            },
            [Gameplay] = new[] { "HUDView", "JoinButtonView", "RoundStateBarView", "KillLogView", "NeonGameplayInjector", "SpectatorListView", "GameModeTitle", "KillAnnouncer", "GameEnd", "HealthHudView", "CameraController" }
        };

        /// <summary>
        /// The views the project context's object holds (kept across scene loads, as the project context).
        /// </summary>
        private static readonly string[] ProjectViews = { "ApplicationService" };

        private static readonly Type[] GameTypes = typeof(SceneContext).Assembly.GetTypes();

        public static void Register()
        {
            Prefabs.Register();
            foreach (string scene in SceneInstallers.Keys)
            {
                string name = scene;
                SceneManager.RegisterSceneBuilder(name, () => Build(name));
            }

            // The arena scene of each map of the game's data (loaded over the Gameplay scene)
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "GameData.json")));
            foreach (string arena in data["maps"].Select(m => (string)m["asset"]))
            {
                SceneManager.RegisterSceneBuilder(arena, BuildArena);
            }
        }

        /// <summary>
        /// An arena scene: its Arena, and a context whose installer hands the arena to the Gameplay scene's camera.
        /// </summary>
        private static void BuildArena()
        {
            SceneContext context = CreateContext("SceneContext", new[] { "ArenaInstaller" });
            Placeholders.MakeView("Arena", context.gameObject);
            FillInstallers(context);
        }

        private static void Build(string scene)
        {
            if (scene == Boot && SceneContext.Project == null)
            {
                SceneContext project = CreateContext("ProjectContext", ProjectInstallers);
                typeof(SceneContext).GetField("_projectContext", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(project, true);
                foreach (string view in ProjectViews.Where(v => Find(v) != null))
                {
                    Placeholders.MakeView(view, project.gameObject);
                }

                FillInstallers(project);
                Placeholders.LoadDataAssets("PickupVisualData");
            }

            SceneContext context = CreateContext("SceneContext", SceneInstallers[scene]);
            if (SceneViews.TryGetValue(scene, out string[] views))
            {
                foreach (string entry in views.Where(v => Find(v.Split(':')[0]) != null))
                {
                    Placeholders.MakeView(entry, context.gameObject);
                }
            }

            FillInstallers(context);
            SceneStates.Apply(scene, context.transform);
        }

        /// <summary>
        /// The installers' fields name the views of their context made so far, else placeholders.
        /// </summary>
        private static void FillInstallers(SceneContext context)
        {
            foreach (MonoInstaller installer in context.GetComponents<MonoInstaller>())
            {
                Placeholders.Fill(installer, context.transform);
            }
        }

        private static SceneContext CreateContext(string name, IEnumerable<string> installers)
        {
            var gameObject = new GameObject(name);
            var context = gameObject.AddComponent<SceneContext>();
            foreach (Type type in installers.Select(Find).Where(t => t != null))
            {
                context.Installers.Add((MonoInstaller)gameObject.AddComponent(type));
            }

            return context;
        }

        private static Type Find(string name)
        {
            Type type = GameTypes.FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                Debug.LogWarning($"{name} is not in the build yet; the scene goes without it");
            }

            return type;
        }
    }
}
