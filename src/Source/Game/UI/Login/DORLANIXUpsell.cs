/*
 * Entry menu offering login or registration. Awake wires the three buttons, and Dispose unwires
 * them and drops the injected service and shared context. Login opens the saved-profile picker
 * when remembered profiles exist; otherwise it marks the shared context as a login and opens
 * verification. Register marks the context as registration and opens the same verification menu,
 * so the shared LogIn flag is what tells the two paths apart.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SBM.DependencyInjection;
using Source.Core.Account;
using Source.Game.UI.OtherMenus;

namespace Source.Game.UI.Login 
{
	public sealed class DORLANIXUpsell : OtherMenu, IDisposable
	{
		/// --- Fields --- ///
		
		AccountService _accountService;
		DORLANIXContext _context;
		
		
		/// --- Inspector --- ///
		
		[SerializeField] PressedButton _loginButton;
		[SerializeField] PressedButton _registerButton;
		[SerializeField] PressedButton _xButton;
		
		
		/// --- Properties --- ///
		
		[Inject] AccountService AccountService { set => _accountService = value; }
		[Inject] DORLANIXContext Context { set => _context = value; }


		/// --- MonoBehaviour --- ///
		
		protected override void Awake()
		{
			base.Awake();
			if (_loginButton != null)
			{
				_loginButton.onClick.AddListener(OnLoginPressed);
			}

			if (_registerButton != null)
			{
				_registerButton.onClick.AddListener(OnRegisterPressed);
			}

			if (_xButton != null)
			{
				_xButton.onClick.AddListener(OnXPressed);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		public override void Dispose()
		{
			base.Dispose();
			if (_loginButton != null)
			{
				_loginButton.onClick.RemoveListener(OnLoginPressed);
			}
			
			if (_registerButton != null)
			{
				_registerButton.onClick.RemoveListener(OnRegisterPressed);
			}

			if (_xButton != null)
			{
				_xButton.onClick.RemoveListener(OnXPressed);
			}
			
			_accountService = null;
			_context = null;
		}

		/// --- Callbacks --- ///

		void OnLoginPressed()
		{
			// Without a service the press is ignored.
			if (_accountService == null) { return; }
			// Example: one remembered profile leads to the picker; zero leads straight to
			// verification with LogIn set.
			if (_accountService.RememberedMidatorProfiles.Count > 0)
			{
				Open<DORLANIXLoginSelect>();
			}
			else
			{
				_context.LogIn = true;
				Open<DORLANIXVerification>();
			}
		}

		void OnRegisterPressed()
		{
			if (_context != null)
			{
				// A null context still opens verification, just without setting the flag.
				_context.LogIn = false;
			}
			
			Open<DORLANIXVerification>();
		}

		void OnXPressed()
		{
			Close();
		}
	}
}
