using System;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.Account;
using Source.Core.Caches;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Game;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Login;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OtherMenus;
using UnityEngine;

namespace Source.Core.Boot
{
    /// <summary>
    /// Drives the boot screen: logs the player in (as this device's guest, or with the MIDATOR login in use),
    /// loads the player's data into the player cache and opens the menus on the Home screen. In offline mode
    /// the login stays local. A failure is shown on the boot screen, with the login buttons to try again.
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

        private bool _loggingIn;

        public BootController(ISBMLog logger, BootView view, IClientAPIService apiService, IPlayerCache playerCache,
            UserSettingsData userSettings, AccountService accountService, ISceneLoader sceneLoader, OtherMenuSystem otherMenuSystem)
        {
            _logger = logger;
            _view = view;
            _apiService = apiService;
            _playerCache = playerCache;
            _userSettings = userSettings;
            _accountService = accountService;
            _sceneLoader = sceneLoader;
            _otherMenuSystem = otherMenuSystem;
        }

        public void Initialize()
        {
            _view.GuestLoginPressed += OnGuestLoginPressed;
            _view.MidatorLoginPressed += OnMidatorLoginPressed;
            if (_accountService != null)
            {
                _accountService.MidatorLoginChanged += OnMidatorLoginChanged;
            }

            _view.ShowBootUI();

            if (_accountService != null && _accountService.IsMidatorLoggedIn)
            {
                LogIn();
            }
            else
            {
                ShowLogin("WELCOME", string.Empty);
            }
        }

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
        }

        private void OnGuestLoginPressed()
        {
            LogIn();
        }

        private void OnMidatorLoginPressed()
        {
            if (_otherMenuSystem == null)
            {
                _logger.LogError("The DORLANIX login can't open: no menu system");
                return;
            }

            _otherMenuSystem.Open<DORLANIXUpsell>();
        }

        private void OnMidatorLoginChanged()
        {
            if (_accountService.IsMidatorLoggedIn)
            {
                LogIn();
            }
        }

        /// <summary>
        /// Authenticates with the MIDATOR login in use, if any, else as this device's guest.
        /// </summary>
        private void LogIn()
        {
            if (_loggingIn)
            {
                return;
            }

            _loggingIn = true;
            _view.ToggleLoginPanel(false);
            _view.UpdateProgress("LOGGING IN", "Authenticating...", 0.25f);

            if (_userSettings.OfflineMode)
            {
                var profile = _userSettings.LastLoggedUserData?.Profile;
                _apiService.AuthenticateOffline(profile != null ? profile.UserID : 0, OnAuthenticated);
                return;
            }

            var login = _accountService != null && _accountService.IsMidatorLoggedIn ? _accountService.MidatorLogin : null;
            _apiService.Authenticate(SystemInfo.deviceUniqueIdentifier, login?.ID, login?.Token, OnAuthenticated);
        }

        private void OnAuthenticated(AccountAccessResponse response)
        {
            if (_view == null)
            {
                return;
            }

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

            // Offline, the player plays with the data of the last login when the backend can't be reached
            if (!response.Success && _userSettings.OfflineMode && _userSettings.LastLoggedUserData?.Profile != null)
            {
                _logger.LogWarning("Offline: playing with the last login's data ({0})", response.Error);
                _playerCache.UserData = _userSettings.LastLoggedUserData;
            }
            else if (!response.Success || _playerCache.UserData == null)
            {
                Fail("Unable to load player data", response);
                return;
            }

            _view.UpdateProgress("LOADING", "Entering the menus...", 1.0f);
            _sceneLoader.LoadMenuScene(ScreenId.Home);
        }

        private void Fail(string title, Response response)
        {
            string reason = response.Error != null ? response.Error.ToString() : $"Status {response.StatusCode}";
            _logger.LogWarning("{0}: {1}", title, reason);
            _loggingIn = false;
            ShowLogin(title.ToUpperInvariant(), reason);
        }

        private void ShowLogin(string title, string description)
        {
            _view.UpdateProgress(title, description, 0.0f);
            _view.ToggleLoginPanel(true);
        }
    }
}
