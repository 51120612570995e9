using System;
using System.Collections.Generic;
using SBM.Logging;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.UI.Menus.Settings;

namespace Source.Core.Account
{
    /// <summary>
    /// The player's MIDATOR account: logging in, registering and verifying by e-mail, logging out,
    /// switching to the account of this device's platform, and the remembered logins. The login in use and
    /// the remembered ones are kept in the user settings; the next start authenticates with the login in use.
    /// </summary>
    public sealed class AccountService : IDisposable
    {
        private ISBMLog _logger;
        private IClientAPIService _apiService;
        private AccountAccessPayload _accountAccessPayload;
        private UserSettingsData _userSettings;

        private AccountCheckPlatformResponseData _platformAccount;
        private string _platformID;
        private string _platformType;

        public AccountService(ISBMLog logger, IClientAPIService apiService, AccountAccessPayload accountAccessPayload, UserSettingsData userSettings)
        {
            _logger = logger;
            _apiService = apiService;
            _accountAccessPayload = accountAccessPayload;
            _userSettings = userSettings;
        }

        /// <summary>
        /// Raised when the login in use changes.
        /// </summary>
        public event Action MidatorLoginChanged;

        /// <summary>
        /// The login in use, or null.
        /// </summary>
        public ProfileSettingsData MidatorLogin => _userSettings?.LoggedInProfile;

        public bool IsMidatorLoggedIn => MidatorLogin != null && !string.IsNullOrEmpty(MidatorLogin.ID) && !string.IsNullOrEmpty(MidatorLogin.Token);

        /// <summary>
        /// The logins the player asked to remember, most recent first.
        /// </summary>
        public List<ProfileSettingsData> RememberedMidatorProfiles => _userSettings?.RememberedProfiles ?? new List<ProfileSettingsData>();

        /// <summary>
        /// True once the player was offered the account of this device's platform.
        /// </summary>
        public bool HasPromptedPlatformLogin { get; private set; }

        /// <summary>
        /// The device this client authenticates as.
        /// </summary>
        private string DeviceID => _accountAccessPayload?.Data?.DeviceID;

        public void Dispose()
        {
            MidatorLoginChanged = null;
            _logger = null;
            _apiService = null;
            _accountAccessPayload = null;
            _userSettings = null;
        }

        /// <summary>
        /// Asks the backend which account the platform's user (e.g. the Steam user) has; the answer is offered
        /// by <see cref="PromptPlatformLogin"/>.
        /// </summary>
        public void CheckPlatform(string platformID, string platformType, ResponseHandler<AccountCheckPlatformResponse> onChecked)
        {
            _platformID = platformID;
            _platformType = platformType;

            _apiService.CheckPlatform(DeviceID, platformID, platformType, response =>
            {
                _platformAccount = response.Success ? response.Data : null;
                onChecked?.Invoke(response);
            });
        }

        /// <summary>
        /// The platform's account when it isn't the one in use, to offer once; null otherwise.
        /// </summary>
        public AccountCheckPlatformResponseData PromptPlatformLogin()
        {
            HasPromptedPlatformLogin = true;

            if (_platformAccount == null || _platformAccount.AccountStatus == AccountStatus.Success_Current)
            {
                return null;
            }

            return _platformAccount;
        }

        /// <summary>
        /// Moves this device to the platform's account found by <see cref="CheckPlatform"/>.
        /// </summary>
        public void SwitchAccount(AccountCheckPlatformResponseData account, ResponseHandler<AccountSwitchResponse> onSwitched)
        {
            _logger?.Log("Switching to the platform's account of user {0}", account?.UserID);

            _apiService.Switch(DeviceID, _platformID, _platformType, response =>
            {
                if (response.Success)
                {
                    _platformAccount = null;
                }

                onSwitched?.Invoke(response);
            });
        }

        /// <summary>
        /// Asks the backend to send a verification code to the e-mail of an existing account.
        /// </summary>
        public void LogIn(string email, ResponseHandler<AccountLoginResponse> onLoggedIn)
        {
            _apiService.LogIn(DeviceID, email, onLoggedIn);
        }

        /// <summary>
        /// Asks the backend to register the e-mail for this device's account and send it a verification code.
        /// </summary>
        public void Register(string email, bool registerNewsletter, ResponseHandler<AccountRegisterResponse> onRegistered)
        {
            _apiService.Register(DeviceID, email, registerNewsletter, onRegistered);
        }

        /// <summary>
        /// Sends the verification code; a valid code makes the account the login in use (and a remembered one).
        /// </summary>
        public void Verify(string email, string code, bool rememberMe, ResponseHandler<AccountVerifyResponse> onVerified)
        {
            _apiService.Verify(DeviceID, email, code, rememberMe, response =>
            {
                var data = response.Success ? response.Data : null;
                if (data != null && !data.CodeInvalid && !data.CodeExpired &&
                    !string.IsNullOrEmpty(data.MidatorID) && !string.IsNullOrEmpty(data.MidatorToken))
                {
                    var profile = new ProfileSettingsData { ID = data.MidatorID, Token = data.MidatorToken };

                    if (rememberMe && _userSettings != null)
                    {
                        _userSettings.RememberedProfiles.RemoveAll(p => p.ID == profile.ID);
                        _userSettings.RememberedProfiles.Insert(0, profile);
                    }

                    SetMidatorLogin(profile);
                }

                onVerified?.Invoke(response);
            });
        }

        /// <summary>
        /// Logs the account out of this device; the next start plays as the device's own account.
        /// </summary>
        public void LogOut(string midatorID, ResponseHandler<AccountLogoutResponse> onLoggedOut)
        {
            _apiService.LogOut(DeviceID, midatorID, response =>
            {
                if (response.Success && response.Data != null && response.Data.LoggedOut)
                {
                    SetMidatorLogin(null);
                }

                onLoggedOut?.Invoke(response);
            });
        }

        /// <summary>
        /// Makes the profile the login in use (null: none) and saves the settings.
        /// </summary>
        public void SetMidatorLogin(ProfileSettingsData profile)
        {
            if (_userSettings == null)
            {
                return;
            }

            _userSettings.LoggedInProfile = profile;
            _userSettings.Save();

            MidatorLoginChanged?.Invoke();
        }

        /// <summary>
        /// Forgets a remembered login and saves the settings.
        /// </summary>
        public void UnrememberProfile(ProfileSettingsData profile)
        {
            if (_userSettings == null || profile == null)
            {
                return;
            }

            _userSettings.RememberedProfiles.RemoveAll(p => p.ID == profile.ID);
            _userSettings.Save();
        }
    }
}
