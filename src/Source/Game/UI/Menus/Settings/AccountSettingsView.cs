/*
 * Runs the account section of the settings menu. It shows the user ID and alias from the player
 * cache and shows either the login or the logout button depending on login state. It also opens
 * external help pages and toggles offline mode. Initialize reads the injected properties, so it
 * must run after injection. It adds every button listener, subscribes to login changes and sets
 * the initial button states. Dispose removes the listeners and the subscription. Toggling offline
 * mode saves the setting and then reloads the application into the Boot scene.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Account;
using Source.Core.Audio;
using Source.Core.Connectivity;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Game.UI.Login;
using Source.Game.UI.OtherMenus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Source.Game.UI.Menus.Settings
{
    internal sealed class AccountSettingsView : SBMBehaviour, IInitialize, IDisposable
    {
		[Inject]
		private IPlayerCache PlayerCache { get; set; }
		[Inject]
		private OtherMenuSystem OtherMenuSystem { get; set; }
		[Inject]
		private AccountService AccountService { get; set; }
		[Inject]
		private IMessageBox MessageBox { get; set; }
		[Inject]
		private UserSettingsData UserSettingsData { get; set; }
		[Inject]
		private ApplicationReloadSignal ApplicationReloadSignal { get; set; }
		[Inject]
		private IAudioService AudioService { get; set; }
		
        /// <summary>
        /// Prepended to the numeric user ID shown in the user ID text.
        /// </summary>
        const string UserIDPrefix = "USER ID: ";

        /// <summary>
        /// These pages open outside the game through Application.OpenURL, from the matching button
        /// handlers.
        /// </summary>
        const string DiscordURL = "https://community.example/invite";
        const string TermsOfServiceURL = "https://support.example/terms/";
        const string SupportURL = "https://support.example/";

        [SerializeField] TMP_Text _usernameText;
        [SerializeField] TMP_Text _userIDText;
		[SerializeField] PressedButton _loginButton;
		[SerializeField] PressedButton _logoutButton;
        [SerializeField] PressedButton _discordButton;
        [SerializeField] PressedButton _termsOfServiceButton;
        [SerializeField] PressedButton _supportButton;
        [SerializeField] PressedButton _offlineButton;
        [SerializeField] TMP_Text _offlineButtonText;
		[SerializeField] AudioEvent _selectAudioEvent;

        /// <summary>
        /// Only the base behaviour runs here; all wiring happens in Initialize.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
			if(_userIDText != null)
			{
                // The null-conditional covers PlayerCache only. With no cache, userID is null and
                // the text shows just the prefix.
                var userID = PlayerCache?.UserData.Profile.UserID.ToString();
                _userIDText.text = UserIDPrefix + userID;
			}

			if(_usernameText != null)
			{
				// With no player cache, the alias text is set to null.
				_usernameText.text = PlayerCache?.UserData.Profile.Alias;
			}

			if (_loginButton != null)
			{
				_loginButton.onClick.AddListener(OnLoginPressed);
			}

			if (_logoutButton != null)
			{
				_logoutButton.onClick.AddListener(OnLogoutPressed);
			}

			if (_discordButton != null)
            {
				_discordButton.onClick.AddListener(OnDiscordPressed);
            }

            if (_termsOfServiceButton != null)
            {
                _termsOfServiceButton.onClick.AddListener(OnTermsOfServicePressed);
            }

            if (_supportButton != null)
            {
                _supportButton.onClick.AddListener(OnSupportPressed);
            }

            if (_offlineButton != null)
            {
                _offlineButton.onClick.AddListener(OnOfflinePressed);
            }

			if(AccountService != null)
			{
				// Lets the buttons refresh when the login state changes elsewhere; Dispose removes
				// this handler.
				AccountService.MidatorLoginChanged += OnLoginChanged;
			}

			// Sets the starting visibility and label, because the login event only fires on later
			// changes.
			UpdateLoginButtons();
            UpdateOfflineButton();
        }

        public void Dispose()
        {
			if (_loginButton != null)
			{
				_loginButton.onClick.RemoveListener(OnLoginPressed);
			}

			if (_logoutButton != null)
			{
				_logoutButton.onClick.RemoveListener(OnLogoutPressed);
			}

			if (_discordButton != null)
            {
                _discordButton.onClick.RemoveListener(OnDiscordPressed);
            }

            if (_termsOfServiceButton != null)
            {
                _termsOfServiceButton.onClick.RemoveListener(OnTermsOfServicePressed);
            }

            if (_supportButton != null)
            {
                _supportButton.onClick.RemoveListener(OnSupportPressed);
            }

            if (_offlineButton != null)
            {
                _offlineButton.onClick.RemoveListener(OnOfflinePressed);
            }

			if (AccountService != null)
			{
				AccountService.MidatorLoginChanged -= OnLoginChanged;
			}

			// Only these four references are cleared; UserSettingsData, ApplicationReloadSignal
			// and AudioService stay assigned.
			PlayerCache = null;
			OtherMenuSystem = null;
			AccountService = null;
			MessageBox = null;
        }

		private void UpdateLoginButtons()
		{
			if(AccountService == null)
			{
				return;
			}
			
			// Exactly one of the two buttons is shown: login while logged out and logout while
			// logged in.
			var isLoggedIn = AccountService.IsMidatorLoggedIn;

			if(_loginButton != null)
			{
				_loginButton.gameObject.SetActive(!isLoggedIn);
			}
            if(_logoutButton != null)
			{
				_logoutButton.gameObject.SetActive(isLoggedIn);
			}
		}

        void UpdateOfflineButton()
        {
            // The label names the action a press will take, so it reads the opposite of the
            // current mode. For example, with OfflineMode true it shows "GO ONLINE".
            _offlineButtonText.text = UserSettingsData.OfflineMode ? "GO ONLINE" : "GO OFFLINE";
        }

		void OnLoginPressed()
		{
			// Account service is empty.
			if(AccountService == null)
			{
				return;
			}
			
			// Cannot log in if already logged in.
			if(!AccountService.IsMidatorLoggedIn)
			{
				if(OtherMenuSystem != null)
				{
					OtherMenuSystem.Open<DORLANIXUpsell>();
				}
				
				AudioService.Play(_selectAudioEvent);
			}
			else
			{
				LogError($"The login button is visible but the user is logged out!");
			}
		}
		
		void OnLogoutPressed()
		{
			// Account service is empty.
			if(AccountService == null)
			{
				return;
			}
			
			// Cannot log out if not logged in.
			if(AccountService.IsMidatorLoggedIn)
			{
				// A logged-in user is sent to the DORLANIXMenu menu.
				if(OtherMenuSystem != null)
				{
					OtherMenuSystem.Open<DORLANIXMenu>();
				}
				
				AudioService.Play(_selectAudioEvent);
			}
			else
			{
				LogError($"The logout button is visible but the user is logged in!");
			}
		}
		
		void OnLoginChanged()
		{
			UpdateLoginButtons();
		}

        void OnDiscordPressed()
        {
            Application.OpenURL(DiscordURL);
			AudioService.Play(_selectAudioEvent);
        }

        void OnTermsOfServicePressed()
        {
            Application.OpenURL(TermsOfServiceURL);
			AudioService.Play(_selectAudioEvent);
        }

        void OnSupportPressed()
        {
            Application.OpenURL(SupportURL);
			AudioService.Play(_selectAudioEvent);
        }

        void OnOfflinePressed()
        {
            // The flipped value is saved before the reload fires, so the new mode is already
            // stored when the application returns to Boot.
            UserSettingsData.OfflineMode = !UserSettingsData.OfflineMode;
            UserSettingsData.Save();

            ApplicationReloadSignal.Fire(SceneLocation.Boot);

			// The select sound is played after the reload signal has fired.
			AudioService.Play(_selectAudioEvent);
		}
    }
}
