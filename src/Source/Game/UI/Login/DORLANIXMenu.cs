/*
 * Shows the logged-in account's ID and lets the user close the menu or log out. Dependencies
 * arrive through write-only injected properties. Button listeners are added in Awake and removed
 * in Dispose, and Initialize fills the email label from the account service's current login.
 * Logging out first asks for confirmation in a message box. On confirm the menu closes, the
 * account service logs out that ID, and a successful response fires the reload signal back to the
 * boot scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SBM.DependencyInjection;
using Source.Core.Account;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.UI.OtherMenus;

namespace Source.Game.UI.Login 
{
	public sealed class DORLANIXMenu : OtherMenu, IDisposable
	{
		/// --- Fields --- ///
		AccountService _accountService;
		IMessageBox _messageBox;
		ApplicationReloadSignal _applicationReloadSignal;


		/// --- Inspector --- ///
		[SerializeField] PressedButton _xButton;
		[SerializeField] TMP_Text _emailText;
		[SerializeField] PressedButton _logOutButton;

		/// --- Properties --- ///
		[Inject] AccountService AccountService { set => _accountService = value; }
		[Inject] IMessageBox MessageBox { set => _messageBox = value; }
		[Inject] ApplicationReloadSignal ApplicationReloadSignal { set => _applicationReloadSignal = value; }
		
		
		/// --- MonoBehaviour --- ///
		
		protected override void Awake()
		{
			base.Awake();
			if (_xButton != null)
			{
				_xButton.onClick.AddListener(OnXPressed);
			}

			if (_logOutButton != null)
			{
				_logOutButton.onClick.AddListener(OnLogOutPressed);
			}
		}

		/// --- Setup --- ///
	
		public override void Initialize()
		{
			base.Initialize();
			// A missing service gives a null login, which falls through to the error branch.
			var midatorLogin = _accountService == null ? null : _accountService.MidatorLogin;
			if (midatorLogin != null && _emailText != null)
			{
				_emailText.text = midatorLogin.ID;
			}
			else
			{
				// Also reached when the email label is unassigned, even if someone is logged in.
				LogError("The logout menu was opened but the user isn't logged in!");
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			if (_xButton != null)
			{
				_xButton.onClick.RemoveListener(OnXPressed);
			}

			if (_logOutButton != null)
			{
				_logOutButton.onClick.RemoveListener(OnLogOutPressed);
			}

			// Cleared after the listeners are removed, so a second Dispose skips the removal
			// steps.
			_xButton = null;
			_emailText = null;
			_logOutButton = null;
		}

		/// --- Callbacks --- ///

		void OnXPressed()
		{
			Close();
		}

		void OnLogOutPressed()
		{
			// Without a message box there is no confirmation, so the logout request is never sent.
			if (_messageBox == null) { return; }
			_messageBox.Show(
				"LOGGING OUT", 
				"Do you want to log out of your SUPER BIT ID?  Game progress will be saved.", 
				MessageBoxType.ConfirmCancel, 
				"CONFIRM", 
				"CANCEL",
				() =>
				{
					// The callback argument after this lambda is null, so only this lambda acts on
					// the user's choice.
					Close();
					
					string midatorID = _accountService == null ? null : _accountService.MidatorLogin.ID;
					if (_accountService == null) { return; }
					_accountService.LogOut(midatorID, OnLoggedOut);
					
				}, null);
		}
				
		void OnLoggedOut(AccountLogoutResponse response)
		{
			// Both the response's Success flag and the data's LoggedOut flag must be true;
			// otherwise nothing is reloaded and the menu simply stays closed.
			if (response.Success && response.Data.LoggedOut)
			{
				_applicationReloadSignal?.Fire(SceneLocation.Boot);
			}
		}
	}
}
