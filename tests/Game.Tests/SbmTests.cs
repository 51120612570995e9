using System.Collections.Generic;
using System.Linq;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Installers;
using SBM.Dispatching;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.Connectivity;
using Source.Core.ResourceServices;
using Source.Core.ZalbenexClientService;
using Source.Game.Factories;
using Source.Game.Installers;
using Source.Game.Signals;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.VisualEffects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Game.UI.Overlay;
using static Game.Tests.TestFields;

namespace Game.Tests
{
    /// <summary>
    /// The Unity stand-in runs frames for every test at once; these tests count frames, so they run alone.
    /// </summary>
    [CollectionDefinition("SBM scenes", DisableParallelization = true)]
    public class SbmScenesCollection
    {
    }

    /// <summary>
    /// In the serial collection, so no other test runs frames while these count them.
    /// </summary>
    [Collection("SBM scenes")]
    public class SbmTests
    {
        [Fact]
        public void SceneContextInjectsConstructorsAndPropertiesFromItsInstallers()
        {
            SceneContext context = null;
            HUDView hud = null;
            GameObject weaponButtons = null;
            // The callback runs while the scene loads, so everything made in it belongs to that
            // scene.
            LoadScene("SbmTests.Injection", () =>
            {
                context = NewSceneContext(typeof(SignalsInstaller));
                hud = NewView<HUDView>("HUD");
                weaponButtons = new GameObject("WeaponButtons");
                weaponButtons.transform.SetParent(hud.transform);
                // Sets the private field as the scene's saved data would; HUDView toggles this
                // object.
                SetField(hud, "_weaponButtonsRootObj", weaponButtons);
            });

            DiContainer container = context.Container;
            var cache = container.Resolve<ResourceCache>();
            Assert.NotNull(cache);
            // AsSingle: every Resolve returns the same cache.
            Assert.Same(cache, container.Resolve<ResourceCache>());
            cache.CacheAsset("missing", null); // logs through the constructor-injected ISBMLog

            // HUDView got both signals through its private [Inject] setters and registered in Initialize.
            container.Resolve<GameplayUIStateChangeSignal>().Fire(GameplayUIState.Spawned);
            Assert.True(weaponButtons.activeSelf);
            container.Resolve<ShowHUDSignal>().Fire(false);
            Assert.False(weaponButtons.activeSelf);

            // Nothing binds this: it resolves to null instead of failing.
            Assert.Null(container.Resolve<IVirtualJoystickLayoutUnbound>());
            UnloadScene("SbmTests.Injection");
        }

        [Fact]
        public void LifecycleRunsInstallInjectInitializeTicksThenEarlyDisposeAndDispose()
        {
            var log = new List<string>();
            SceneContext context = null;
            LoadScene("SbmTests.Lifecycle", () =>
            {
                context = NewSceneContext(typeof(GameplaySceneSignalInstaller), typeof(ProbeInstaller));
                context.GetComponent<ProbeInstaller>().Log = log;
            });

            var probe = context.Container.Resolve<LifecycleProbe>();
            Assert.NotNull(probe.VisibleSignal); // bound by the first commit's GameplaySceneSignalInstaller
            // Installing comes before construction. NonLazy builds the probe during install,
            // before any Resolve. The load frame already ran one Tick and LateTick.
            Assert.Equal(new[] { "install", "construct", "inject", "Initialize", "LateInitialize", "Tick", "LateTick" }, log);

            log.Clear();
            // VariableTick runs only while ConditionalRate is true, between Tick and LateTick.
            probe.Rate = true;
            Host.RunFrame(0.02f);
            Assert.Equal(new[] { "Tick", "VariableTick", "LateTick" }, log);

            log.Clear();
            UnloadScene("SbmTests.Lifecycle");
            // On unload, EarlyDispose always comes before Dispose.
            Assert.Equal(new[] { "EarlyDispose", "Dispose" }, log);
        }

        [Fact]
        public void SignalReachesEveryRegisteredViewAndNoneAfterTheyUnRegister()
        {
            SceneContext context = null;
            HUDView hud = null;
            SpectateTextView spectate = null;
            GameObject weaponButtons = null;
            LoadScene("SbmTests.Signal", () =>
            {
                context = NewSceneContext(typeof(SignalsInstaller));
                hud = NewView<HUDView>("HUD");
                weaponButtons = new GameObject("WeaponButtons");
                weaponButtons.transform.SetParent(hud.transform);
                SetField(hud, "_weaponButtonsRootObj", weaponButtons);
                spectate = NewView<SpectateTextView>("SpectateText");
                SetField(spectate, "_spectateTextObject", new GameObject("Text"));
            });
            var signal = context.Container.Resolve<GameplayUIStateChangeSignal>();

            signal.Fire(GameplayUIState.Spectating);
            Assert.True(spectate.gameObject.activeSelf);
            // Spectating shows the spectate text and hides the weapon buttons; Spawned reverses
            // both.
            Assert.False(weaponButtons.activeSelf);

            signal.Fire(GameplayUIState.Spawned);
            Assert.False(spectate.gameObject.activeSelf);
            Assert.True(weaponButtons.activeSelf);

            // Both views UnRegister in OnDestroy; the objects they drove stay as they were.
            GameObject spectateObject = spectate.gameObject;
            // The components are destroyed, not their objects. Destroy takes effect at the end of
            // a frame, hence the frame before the next Fire.
            Object.Destroy(hud);
            Object.Destroy(spectate);
            Host.RunFrame(0.02f);
            signal.Fire(GameplayUIState.Pending);
            Assert.False(spectateObject.activeSelf);
            Assert.True(weaponButtons.activeSelf);
            UnloadScene("SbmTests.Signal");
        }

        [Fact]
        public void FactoryHandsOutAReleasedObjectAgainAndGrowsWhenAllAreOut()
        {
            SceneContext context = null;
            LoadScene("SbmTests.Pool", () =>
            {
                // Prefab is set here, after AddComponent but before the install reads it during
                // the load frame.
                context = NewSceneContext(typeof(BloodSpurtBindings));
                context.GetComponent<BloodSpurtBindings>().Prefab = Host.CreatePrefab("BloodSquib").AddComponent<BloodSquib>();
            });

            // Built by the container from WithArguments(prefab, 2), then filled in Initialize.
            var factory = context.Container.Resolve<BloodSpurtFactory>();
            // Two, from WithArguments(prefab, 2).
            Assert.Equal(2, factory.PoolSize);
            Assert.All(factory.Objects, squib => Assert.False(squib.gameObject.activeSelf));

            BloodSquib first = factory.Spawn();
            Assert.True(first.Active);
            Assert.True(first.gameObject.activeSelf);
            factory.Despawn(first);
            Assert.False(first.Active);
            Assert.False(first.gameObject.activeSelf);
            // A released object is handed out again before the pool grows.
            Assert.Same(first, factory.Spawn());

            BloodSquib second = factory.Spawn();
            BloodSquib third = factory.Spawn();
            Assert.NotSame(first, second);
            Assert.NotSame(second, third);
            // With both out, a third Spawn grows the pool by one.
            Assert.Equal(3, factory.PoolSize);
            Assert.Equal(3, factory.Objects.Count);

            // The objects handed out stay in front of those released (the scoreboard reads the first GetTotalActive)
            factory.Despawn(first);
            // Only those still out: releasing first moved it behind second and third.
            Assert.Equal(new[] { second, third }, factory.Objects.Take(factory.GetTotalActive()));
            // and those released keep their order in the hierarchy (a list released whole is handed out again in its order)
            factory.Despawn(second);
            factory.Despawn(third);
            // Once all are released, the original order is back.
            Assert.Equal(new[] { first, second, third }, factory.Objects);
            UnloadScene("SbmTests.Pool");
        }

        // ApplicationService on the project context's object (as example/Boot holds it) is injected and ticked,
        // so it hands on what the web layer and the game server queue for the main thread
        [Fact]
        public void ProjectContextRunsTheBehavioursOnItsOwnObject()
        {
            SceneContext project = null;
            LoadScene("SbmTests.Project", () =>
            {
                project = NewSceneContext(typeof(DispatcherInstaller));
                // Sets the private flag that makes this a project context.
                SetField(project, "_projectContext", true);
                new GameObject("ApplicationService").AddComponent<ApplicationService>().transform.SetParent(project.transform);
            });

            try
            {
                bool ran = false;
                project.Container.Resolve<CallbackDispatcher>().Dispatch(() => ran = true);
                Host.RunFrame(0.02f);
                Assert.True(ran);
            }
            finally
            {
                // In finally, so the object and its dispatcher go even when an assert fails.
                Object.DestroyImmediate(project.gameObject);
                UnloadScene("SbmTests.Project");
            }
        }

        // A prefab copy that a view's Awake makes with a plain Instantiate (LoadoutSlotView's weapon cards) is
        // injected and initialized before the scene's LateInitialize (MenuController's start screen), and so is a lazy
        // binding of the scene's that its context first takes (the Menus scene's profile view model)
        [Fact]
        public void PlainCopiesAreInitializedBeforeTheSceneLateInitializes()
        {
            var log = new List<string>();
            SceneContext context = null;
            LoadScene("SbmTests.Copies", () =>
            {
                context = NewSceneContext(typeof(ProbeInstaller));
                context.GetComponent<ProbeInstaller>().Log = log;
                // Static and read by CopyProbe's setter, so it is set before CopyingView's Awake
                // copies the prefab.
                CopyProbe.Log = log;
                new GameObject("View").AddComponent<CopyingView>();
            });

            // Starting from "copy inject", the next four entries must come in this order; install
            // and earlier entries are skipped.
            Assert.Equal(new[] { "copy inject", "copy Initialize", "lazy Initialize", "LateInitialize" }, log.GetRange(log.IndexOf("copy inject"), 4));
            UnloadScene("SbmTests.Copies");
        }

        // As TelemetryService's constructor takes ClientAPIService, whose constructor takes PlayerCache, which takes
        // TelemetryService by an [Inject] property: the property is set once the object is built; a cycle of
        // constructors stays an error (the parameter is left empty)
        [Fact]
        public void ACycleThroughAnInjectedPropertyIsResolvedAndACycleOfConstructorsIsNot()
        {
            // A bare container, with no scene or installers.
            var container = new DiContainer();
            container.BindSelf<CycleTelemetry>();
            container.BindSelf<CycleApi>();
            container.BindSelf<CycleCache>();
            container.BindSelf<ConstructorLoop>();
            container.BindSelf<ConstructorLoopBack>();
            try
            {
                var telemetry = container.Resolve<CycleTelemetry>();
                Assert.Same(telemetry, telemetry.Api.Cache.Telemetry);
                // The constructor cycle leaves ConstructorLoopBack's parameter null rather than
                // throwing.
                Assert.Null(container.Resolve<ConstructorLoop>().Back.Loop);
            }
            finally
            {
                // In finally, so a failing assert still disposes the container.
                container.Dispose();
            }
        }

        // ---- scene plumbing: what the host (example/Boot) does for a scene ----

        private static void LoadScene(string name, System.Action build)
        {
            // A scene that stays loaded, so the test scenes never become the active scene (objects other tests
            // make outside a scene would otherwise land in them and go when they are unloaded).
            if (!SceneManager.GetSceneByName("SbmTests.Base").IsValid())
            {
                SceneManager.RegisterSceneBuilder("SbmTests.Base", () => { });
                SceneManager.LoadScene("SbmTests.Base", LoadSceneMode.Additive);
                // One frame lets the base scene finish loading before the first test scene.
                Host.RunFrame(0.02f);
            }

            SceneManager.RegisterSceneBuilder(name, build);
            SceneManager.LoadScene(name, LoadSceneMode.Additive);
            // One frame runs the build callback and the context's install, inject and initialize.
            Host.RunFrame(0.02f);
        }

        private static void UnloadScene(string name)
        {
            SceneManager.UnloadSceneAsync(name);
            // The unload is async; the frame completes it and runs EarlyDispose and Dispose.
            Host.RunFrame(0.02f);
        }

        private static SceneContext NewSceneContext(params System.Type[] installers)
        {
            var gameObject = new GameObject("SceneContext");
            var context = gameObject.AddComponent<SceneContext>();
            foreach (System.Type type in installers)
            {
                // Installers are added in the order given. A type that is not a MonoInstaller
                // fails the cast.
                context.Installers.Add((MonoInstaller)gameObject.AddComponent(type));
            }

            return context;
        }

        private static T NewView<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        // ---- bindings that no first-commit installer that compiles today makes ----

        public interface IVirtualJoystickLayoutUnbound
        {
        }

        /// <summary>What GameplayUISignalInstaller and ZalbenexServiceInstaller bind (they don't compile yet), plus a cache.</summary>
        public sealed class SignalsInstaller : MonoInstaller
        {
            public override void InstallBindings(IContainer container)
            {
                container.BindSelf<GameplayUIStateChangeSignal>();
                container.BindSelf<ShowHUDSignal>();
                container.BindSelf<JoinRequestGrantedSignal>();
                container.Bind<ResourceCache>().AsSingle();
            }
        }

        /// <summary>The factory binding of BloodSpurtInstaller (which doesn't compile yet: its BloodSquibService needs Vector2D).</summary>
        public sealed class BloodSpurtBindings : MonoInstaller
        {
            public BloodSquib Prefab { get; set; }

            public override void InstallBindings(IContainer container)
            {
                // Prefab is read when bindings install, so it has to be set before then.
                container.Bind<BloodSpurtFactory>()
                    .AsSingle<BloodSpurtFactory>()
                    .WithArguments(Prefab, 2);
            }
        }

        public sealed class DispatcherInstaller : MonoInstaller
        {
            public override void InstallBindings(IContainer container)
            {
                container.Bind<CallbackDispatcher>().AsSingle();
            }
        }

        /// <summary>Copies a prefab holding a GameObjectContext in its Awake, as LoadoutSlotView copies its cards.</summary>
        public sealed class CopyingView : MonoBehaviour
        {
            private void Awake()
            {
                Instantiate(CopyProbe.Prefab(), transform);
            }
        }

        public sealed class CopyProbe : MonoBehaviour, IInitialize
        {
            public static List<string> Log { get; set; }

            [Inject]
            private ISBMLog Logger
            {
                // The setter only logs; the value is not kept.
                set => Log.Add("copy inject");
            }

            public void Initialize() => Log.Add("copy Initialize");

            [Inject]
            private LazyProbe Lazy
            {
                // Taking LazyProbe here first builds the lazy binding. Its Initialize then comes
                // before the scene's LateInitialize.
                set { }
            }

            public static GameObject Prefab()
            {
                GameObject prefab = Host.CreatePrefab("Copy");
                prefab.AddComponent<GameObjectContext>();
                prefab.AddComponent<CopyProbe>();
                return prefab;
            }
        }

        public sealed class ProbeInstaller : MonoInstaller
        {
            public List<string> Log { get; set; }

            public override void InstallBindings(IContainer container)
            {
                Log.Add("install");
                container.Bind<LifecycleProbe>().AsSingle().WithArguments(Log).NonLazy();
                // Without NonLazy: built only when first taken, here by CopyProbe.
                container.Bind<LazyProbe>().AsSingle().WithArguments(Log);
            }
        }

        /// <summary>Bound lazily: built when first taken.</summary>
        public sealed class LazyProbe : IInitialize
        {
            private readonly List<string> _log;

            public LazyProbe(List<string> log)
            {
                _log = log;
            }

            public void Initialize() => _log.Add("lazy Initialize");
        }

        public sealed class CycleTelemetry
        {
            public CycleTelemetry(CycleApi api) => Api = api;

            public CycleApi Api { get; }
        }

        public sealed class CycleApi
        {
            public CycleApi(CycleCache cache) => Cache = cache;

            public CycleCache Cache { get; }
        }

        public sealed class CycleCache
        {
            [Inject] public CycleTelemetry Telemetry { get; private set; }
        }

        public sealed class ConstructorLoop
        {
            public ConstructorLoop(ConstructorLoopBack back) => Back = back;

            public ConstructorLoopBack Back { get; }
        }

        public sealed class ConstructorLoopBack
        {
            public ConstructorLoopBack(ConstructorLoop loop) => Loop = loop;

            public ConstructorLoop Loop { get; }
        }

        /// <summary>Records the calls the framework makes on a bound object.</summary>
        public sealed class LifecycleProbe : IInitialize, ILateInitialize, ITickable, ILateTickable, IVariableTickable,
            IEarlyDisposable, System.IDisposable
        {
            private readonly List<string> _log;

            public LifecycleProbe(GameplaySceneVisibleSignal visibleSignal, List<string> log)
            {
                VisibleSignal = visibleSignal;
                _log = log;
                _log.Add("construct");
            }

            public GameplaySceneVisibleSignal VisibleSignal { get; }

            public bool Rate { get; set; }

            [Inject]
            private ISBMLog Logger
            {
                set
                {
                    // Logs only a non-null logger, so "inject" shows ISBMLog was bound and set.
                    if (value != null)
                    {
                        _log.Add("inject");
                    }
                }
            }

            public bool ConditionalRate => Rate;

            public void Initialize() => _log.Add("Initialize");

            public void LateInitialize() => _log.Add("LateInitialize");

            public void Tick() => _log.Add("Tick");

            public void VariableTick() => _log.Add("VariableTick");

            public void LateTick() => _log.Add("LateTick");

            public void EarlyDispose() => _log.Add("EarlyDispose");

            public void Dispose() => _log.Add("Dispose");
        }
    }
}
