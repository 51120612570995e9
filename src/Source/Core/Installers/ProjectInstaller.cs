using Newtonsoft.Json;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Factories;
using SBM.DependencyInjection.Installers;
using Source.Core.Account;
using Source.Core.AssetBundleServices;
using Source.Core.Caches;
using Source.Core.DeepLink;
using Source.Core.LocalNotifications;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.ThirdParty;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.Tweens;
using Source.Core.Users;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.InputDevices;
using Source.Game.Settings;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Signals;
using UnityEngine;

namespace Source.Core.Installers
{
    /// <summary>
    /// The project-wide services: build and game settings, storage, static data, user settings, the web API and
    /// its caches, users, the account, resources and asset bundles (simulated: the game's assets are at hand),
    /// scene loading, telemetry, local notifications, Steam, the controllers' input, the UI's tweens and the signals
    /// nobody else binds; the push service, with the alert of another device's login.
    /// The framework's own services (ISBMLog, ICoroutine, CallbackDispatcher) come with the project context's
    /// container.
    /// </summary>
    public sealed class ProjectInstaller : MonoInstaller
    {
        private const string BuildSettingsResource = "BuildSettings";

        [SerializeField]
        private InputDeviceSettings _inputDeviceSettings;

        [SerializeField]
        private GameSettings _gameSettings;

        public override void InstallBindings(IContainer container)
        {
            BuildSettings buildSettings = LoadBuildSettings();
            container.Bind<BuildSettings>().AsSingle(buildSettings);
            container.Bind<APISettings>().AsSingle(buildSettings.APISettings);
            container.Bind<InputDeviceSettings>().AsSingle(_inputDeviceSettings);
            container.Bind<GameSettings>().AsSingle(_gameSettings);

            container.Bind<IStorageService>().AsSingle<StorageService>();
            container.Bind<IDataService>().AsSingle<DataService>();
            container.BindSelf<SaveUserSettingsSignal>();
            container.BindSelf<UserSettingsData>();

            container.BindSelf<Pathing>();
            container.BindSelf<ServerTime>();
            container.BindSelf<GameCache>();
            container.BindSelf<CurrencyUpdatedSignal>();
            container.BindSelf<RequestingGameSignal>();
            container.BindSelf<RequestingGameFailedSignal>();
            container.Bind<AccountAccessPayload>().AsSingle(new AccountAccessPayload(new ClientAuthenticationPayload()));
            container.Bind<IAPIService>().AsSingle<APIService>();
            // The player cache first: it and the API service reach each other through the telemetry
            container.Bind<IPlayerCache>().AsSingle<PlayerCache>().NonLazy();
            container.Bind<IClientAPIService>().AsSingle<ClientAPIService>();
            container.BindSelf<PusherEventReceivedSignal>();
            container.BindSelf<PusherService>().NonLazy();
            container.BindSelf<SelfOnlineController>().NonLazy();
            container.BindSelf<RemoteCache>();
            container.BindSelf<AccountService>();
            container.Bind<IUser>().AsTransient<User>();
            container.Bind<IFactory<IUser>>().AsSingle<UserFactory>();
            container.Bind<IUserController>().AsSingle<UserController>();

            container.Bind<IAssetBundleService>().AsSingle<SimulatedAssetBundleService>();
            container.BindSelf<ResourceCache>();
            container.Bind<IResourceService>().AsSingle<ResourceService>();
            container.BindSelf<StartScreenContext>();
            container.BindSelf<DeepLinkContext>();
            container.BindSelf<DeepLinkService>().NonLazy();
            container.BindSelf<RequestActiveMenuSignal>();
            container.Bind<ISceneLoader>().AsSingle<SceneLoader>();
            container.BindSelf<TelemetryService>();
            container.BindSelf<LocalNotificationService>();
            container.BindSelf<SteamService>().NonLazy();
            ControllerInstaller.InstallBindings(container);

            container.Bind<ITween<int>>().AsTransient<IntTweener>();
            container.Bind<ITween<float>>().AsTransient<FloatTweener>();
            container.Bind<ITween<Color>>().AsTransient<ColorTweener>();
            container.Bind<ITween<Vector2>>().AsTransient<Vector2Tweener>();
            container.Bind<ITween<Vector3>>().AsTransient<Vector3Tweener>();
            container.BindSelf<BackButtonPressedSignal>();
            container.BindSelf<ResolutionChangedSignal>();
        }

        /// <summary>
        /// The build's settings from the resource BuildSettings (JSON), else the defaults (no backend named).
        /// </summary>
        private static BuildSettings LoadBuildSettings()
        {
            TextAsset file = Resources.Load<TextAsset>(BuildSettingsResource);
            BuildSettings settings = file != null ? JsonConvert.DeserializeObject<BuildSettings>(file.text) : new BuildSettings();
            settings.FeatureSettings = settings.FeatureSettings ?? new FeatureSettings();
            settings.ServerSettings = settings.ServerSettings ?? new RealTimeServerSettings();
            return settings;
        }
    }
}
