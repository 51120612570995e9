using System;
using System.Collections;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.Account;
using Source.Core.AssetBundleServices;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Debugging;
using Source.Core.Platform;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Game;
using Source.Core.WebServices.Responses.User;
using Source.Game.Data;
using Source.Game.UI.Login;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OtherMenus;
using UnityEngine;
using AvatarData = Source.Core.WebServices.Data.AvatarData;

namespace Source.Core.Boot
{
    /// <summary>
    /// Drives the boot screen: logs the player in (as this device's guest, or with the MIDATOR login in use),
    /// loads the player's data into the player cache, has the account of the platform's signed-in user checked (the Home
    /// screen offers it when it is another) and opens the menus on the Home screen. In offline mode
    /// the login stays local, and with no backend the player plays as the last login or as a new player.
    /// A failure is shown on the boot screen, with the login buttons to try again.
    /// </summary>
    public sealed class BootController : IInitialize, IDisposable
    {
        private ISBMLog _logger;
        private BootView _view;
        private IClientAPIService _apiService;
        private IPlayerCache _playerCache;
        private UserSettingsData _userSettings;
        private AccountService _accountService;
        private ISceneLoader _sceneLoader;
        private OtherMenuSystem _otherMenuSystem;
        private IAPIService _webService;
        private IAudioService _audioService;
        private IAssetBundleService _assetBundleService;
        private IResourceService _resourceService;
        private IVisualDataService _visualDataService;
        private ICoroutine _coroutine;
        private IDebugService _debugService;
        private IPlatformService _platformService;

        /// <summary>
        /// Set while a login is in flight so a second press or login change is ignored. Only Fail
        /// clears it, so after a successful login any later LogIn call does nothing.
        /// </summary>
        private bool _loggingIn;

        public BootController(ISBMLog logger, BootView view, IClientAPIService apiService, IPlayerCache playerCache,
            UserSettingsData userSettings, AccountService accountService, ISceneLoader sceneLoader, OtherMenuSystem otherMenuSystem,
            IAPIService webService, IAudioService audioService, IAssetBundleService assetBundleService, IResourceService resourceService,
            IVisualDataService visualDataService, ICoroutine coroutine, IDebugService debugService, IPlatformService platformService)
        {
            _logger = logger;
            _view = view;
            _apiService = apiService;
            _playerCache = playerCache;
            _userSettings = userSettings;
            _accountService = accountService;
            _sceneLoader = sceneLoader;
            _otherMenuSystem = otherMenuSystem;
            _webService = webService;
            _audioService = audioService;
            _assetBundleService = assetBundleService;
            _resourceService = resourceService;
            _visualDataService = visualDataService;
            _coroutine = coroutine;
            _debugService = debugService;
            _platformService = platformService;
        }

        public void Initialize()
        {
            // The audio service is optional here, so loading is skipped when none is bound.
            _audioService?.LoadAudioData();
            // Subscribed before the boot UI shows, so the login buttons work as soon as the panel
            // appears.
            _view.GuestLoginPressed += OnGuestLoginPressed;
            _view.MidatorLoginPressed += OnMidatorLoginPressed;
            if (_accountService != null)
            {
                _accountService.MidatorLoginChanged += OnMidatorLoginChanged;
            }

            _view.ShowBootUI();

            // A MIDATOR login already kept logs in at once, without showing the login panel.
            if (_accountService != null && _accountService.IsMidatorLoggedIn)
            {
                LogIn(_accountService.MidatorLogin);
            }
            else
            {
                ShowLogin("WELCOME", string.Empty);
            }
        }

        /// <summary>
        /// Unsubscribes before clearing the fields. Callbacks still in flight then find the view
        /// null and stop.
        /// </summary>
        public void Dispose()
        {
            if (_view != null)
            {
                _view.GuestLoginPressed -= OnGuestLoginPressed;
                _view.MidatorLoginPressed -= OnMidatorLoginPressed;
            }

            if (_accountService != null)
            {
                _accountService.MidatorLoginChanged -= OnMidatorLoginChanged;
            }

            _logger = null;
            _view = null;
            _apiService = null;
            _playerCache = null;
            _userSettings = null;
            _accountService = null;
            _sceneLoader = null;
            _otherMenuSystem = null;
            _webService = null;
            _audioService = null;
            _assetBundleService = null;
            _resourceService = null;
            _visualDataService = null;
            _coroutine = null;
            _platformService = null;
        }

        private void OnGuestLoginPressed()
        {
            LogIn(null);
        }

        private void OnMidatorLoginPressed()
        {
            // With no menu system the press is only logged, and the login panel stays as it is.
            if (_otherMenuSystem == null)
            {
                _logger.LogError("The DORLANIX login can't open: no menu system");
                return;
            }

            _otherMenuSystem.Open<DORLANIXUpsell>();
        }

        /// <summary>
        /// Only a login that became active logs in; a logout leaves the boot screen as it is.
        /// </summary>
        private void OnMidatorLoginChanged()
        {
            if (_accountService.IsMidatorLoggedIn)
            {
                LogIn(_accountService.MidatorLogin);
            }
        }

        /// <summary>
        /// Authenticates with the MIDATOR login, or as this device's guest when there is none.
        /// </summary>
        private void LogIn(ProfileSettingsData login)
        {
            if (_loggingIn)
            {
                return;
            }

            _loggingIn = true;
            // Hides the login buttons and shows the progress slider in their place.
            _view.ToggleLoginPanel(false);
            _view.UpdateProgress("LOGGING IN", "Authenticating...", 0.25f);

            // Offline, the user data is set before authenticating, because OnInitialized fails
            // when the player cache holds none. A player with no last login gets UserID 0, the
            // same ID as NewPlayer(0).
            if (_userSettings.OfflineMode)
            {
                // Offline, the player plays as the last login, else as a new player
                _playerCache.UserData = _userSettings.LastLoggedUserData?.Profile != null ? _userSettings.LastLoggedUserData : NewPlayer(0);
                _apiService.AuthenticateOffline(_userSettings.LastLoggedUserData?.Profile?.UserID ?? 0, OnAuthenticated);
                return;
            }

            // A null login sends null ID and token, which authenticates this device's guest.
            _apiService.Authenticate(SystemInfo.deviceUniqueIdentifier, login?.ID, login?.Token, OnAuthenticated);
        }

        private void OnAuthenticated(AccountAccessResponse response)
        {
            // A null view means the controller was disposed while the request was in flight.
            if (_view == null)
            {
                return;
            }

            // Both the transport and the API result must succeed.
            if (!response.Success || !response.APISuccess)
            {
                Fail("Unable to log in", response);
                return;
            }

            _view.UpdateProgress("LOGGING IN", "Loading player data...", 0.5f);
            _apiService.Initialize(OnInitialized);
        }

        private void OnInitialized(GetUserDataResponse response)
        {
            if (_view == null)
            {
                return;
            }

            // A successful response is not enough: the player cache must also hold user data.
            if (!response.Success || _playerCache.UserData == null)
            {
                Fail("Unable to load player data", response);
                return;
            }

            // The debug menu opens for administrators only
            _debugService?.ValidateAccess();
            _view.UpdateProgress("LOADING", "Entering the menus...", 1.0f);

            // The platform's signed-in user may have another account, which the Home screen then offers
            if (_platformService != null && _platformService.IsAuthenticated)
            {
                // The menus load whatever the check returns. The null check covers a controller
                // disposed before the callback.
                _accountService.CheckPlatform(_platformService.UserID, _platformService.PlatformType,
                    checkedPlatform => _coroutine?.StartCoroutine(LoadServicesThenMenus()));
                return;
            }

            _coroutine.StartCoroutine(LoadServicesThenMenus());
        }

        /// <summary>
        /// The asset bundles, resources and visual data the menus show, then the menus on the Home screen.
        /// </summary>
        private IEnumerator LoadServicesThenMenus()
        {
            // Asset bundles load before resources. Visual data is then polled once a frame, and
            // the Home screen never opens while Loaded stays false.
            yield return _assetBundleService.Initialize(PlatformUtility.GetCurrentPlatformName(), _webService.GetCDNLocation());
            yield return _resourceService.Initialize();
            _visualDataService.LoadVisualData();
            while (!_visualDataService.Loaded)
            {
                yield return null;
            }

            _sceneLoader.LoadMenuScene(ScreenId.Home);
        }

        /// <summary>
        /// A player with no progress yet, as the game server makes one for a player without a token: level 1, the
        /// first avatar, perk and badge, loadouts of the first primary and secondary weapons (owned, with their
        /// weapon types), and the three bounty slots, empty.
        /// </summary>
        private static UserData NewPlayer(int userID)
        {
            // Three loadouts, IDs 0 to 2, each with primary 1 and secondary 21, matching the owned
            // weapons and each weapon type's selected weapon.
            var loadouts = new LoadoutData[3];
            for (int i = 0; i < loadouts.Length; i++)
            {
                loadouts[i] = new LoadoutData { ID = i, PrimaryID = 1, SecondaryID = 21 };
            }

            return new UserData
            {
                Profile = new ProfileData { UserID = userID, Alias = "Player" + userID, LevelID = 1, Valor = 1000, BadgeID = 1, AvatarID = 1, PerkID = 1 },
                Loadouts = loadouts,
                Weapons = new[] { new PlayerWeaponData { ID = 1, Amount = 1 }, new PlayerWeaponData { ID = 21, Amount = 1 } },
                WeaponTypes = new[]
                {
                    new PlayerWeaponType { ID = 1, IsOwned = true, LevelID = 1, WeaponSelected = 1 },
                    new PlayerWeaponType { ID = 3, IsOwned = true, LevelID = 1, WeaponSelected = 21 }
                },
                Avatars = new[] { new AvatarData { ID = 1, IsOwned = true } },
                Badges = new[] { new UserBadgeData { ID = 1, IsOwned = true } },
                Challenges = new UserChallengeData[0],
                Directives = new AssignedDirectiveData[0],
                Medals = new UserMedalData[0],
                Perks = new[] { new PlayerPerkData { ID = 1, IsOwned = true } },
                BountySlots = new[] { new BountySlot { SlotID = 1 }, new BountySlot { SlotID = 2 }, new BountySlot { SlotID = 3 } },
                Friends = new ProfileData[0],
                FriendPresences = new UserPresenceData[0],
                FriendClans = new ClanData[0],
                ClanMemberPresences = new UserPresenceData[0],
                Inbox = new InboxData[0],
                UnredeemedOrderIDs = new uint[0]
            };
        }

        private void Fail(string title, Response response)
        {
            // The error text is preferred. Without one the status code is shown, e.g. "Status
            // 500".
            string reason = response.Error != null ? response.Error.ToString() : $"Status {response.StatusCode}";
            _logger.LogWarning("{0}: {1}", title, reason);
            // Clears the in-flight guard so the login buttons can try again.
            _loggingIn = false;
            // The title shows uppercased, e.g. "Unable to log in" becomes "UNABLE TO LOG IN".
            ShowLogin(title.ToUpperInvariant(), reason);
        }

        private void ShowLogin(string title, string description)
        {
            // Progress drops to 0 whenever the login panel comes back.
            _view.UpdateProgress(title, description, 0.0f);
            _view.ToggleLoginPanel(true);
        }
    }
}
