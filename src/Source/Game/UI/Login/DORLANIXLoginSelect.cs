/*
 * Shows a menu of remembered profiles, where the user can log in with one, forget one, or start a
 * new login through the verification menu. Dependencies arrive through injected property setters,
 * Awake hooks up the button and entry events, Initialize fills the entries from the account
 * service's remembered profiles, and Dispose unhooks the events and drops the references.
 * Initialize leaves the entries untouched when no account service was injected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SBM.DependencyInjection;
using Source.Game.UI.OtherMenus;
using Source.Core.Account;
using Source.Core.Connectivity;

namespace Source.Game.UI.Login 
{
	public sealed class DORLANIXLoginSelect : OtherMenu, IInitialize, IDisposable
	{

		/// --- Fields --- ///
		
		DORLANIXContext _context;
		AccountService _accountService;
		ApplicationReloadSignal _applicationReloadSignal;
		
		
		/// --- Inspector --- ///
		
		[SerializeField] PressedButton _xButton;
		[SerializeField] PressedButton _loginButton;
		[SerializeField] RememberedLoginEntry[] _loginEntries;
		
		
		/// --- Properties --- ///
		
		[Inject] DORLANIXContext Context { set => _context = value; }
		[Inject] AccountService AccountService { set => _accountService = value; }
		[Inject] ApplicationReloadSignal ApplicationReloadSignal { set => _applicationReloadSignal = value; }
		

		/// --- MonoBehaviour --- ///

		protected override void Awake()
		{
			base.Awake();
			
			if (_xButton != null)
			{
				_xButton.onClick.AddListener(OnXPressed);
			}

			if (_loginButton != null)
			{
				_loginButton.onClick.AddListener(OnLoginPressed);
			}

			// Each entry's events are subscribed here, and Dispose removes the same two handlers.
			for (int i = 0; i < _loginEntries.Length; ++i)
			{
				_loginEntries[i].EntryPressed += OnLoginEntryPressed;
				_loginEntries[i].XPressed += OnLoginEntryXPressed;
			}
		}


		/// --- Setup --- ///
	
		public override void Initialize()
		{
			base.Initialize();
			if (_accountService != null)
			{
				var profiles = _accountService.RememberedMidatorProfiles;
				
				// Only as many slots as there are both entries and profiles are filled; for
				// example, 4 entries and 2 profiles fill slots 0–1, and the next loop hides slots
				// 2–3.
				int entriesToSetup = Mathf.Min(_loginEntries.Length, profiles.Count);
				for (int i = 0; i < entriesToSetup; ++i)
				{
					var profile = profiles[i];
					_loginEntries[i].gameObject.SetActive(true);
					_loginEntries[i].Populate(profile);
				}
				
				for (int i = entriesToSetup; i < _loginEntries.Length; ++i)
				{
					_loginEntries[i].gameObject.SetActive(false);
				}
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			if (_xButton != null)
			{
				_xButton.onClick.RemoveListener(OnXPressed);
			}
			
			if (_loginButton != null)
			{
				_loginButton.onClick.RemoveListener(OnLoginPressed);
			}

			for (int i = 0; i < _loginEntries.Length; ++i)
			{
				_loginEntries[i].EntryPressed -= OnLoginEntryPressed;
				_loginEntries[i].XPressed -= OnLoginEntryXPressed;
			}

			// Once these are null, later callbacks skip the account and context work through their
			// null checks.
			_context = null;
			_accountService = null;
			_applicationReloadSignal = null;
		}

		/// --- Callbacks --- ///

		void OnXPressed()
		{
			Destroy(gameObject);
		}

		void OnLoginEntryXPressed(RememberedLoginEntry entry)
		{
			for (int i = 0; i < _loginEntries.Length; ++i)
			{
				// The entry is matched by reference; its slot is hidden and its profile forgotten,
				// but the remaining slots are not reordered.
				if (_loginEntries[i] == entry)
				{
					_loginEntries[i].gameObject.SetActive(false);
					
					if (_accountService == null) { continue; }
					_accountService.UnrememberProfile(entry.Profile);
				}
			}
			
			// If there are no more remembered profiles, go straight to the verification menu
			if (_accountService != null)
			{
				// With no profiles left, this does the same as the login button: it sets LogIn and
				// opens verification.
				if (_accountService.RememberedMidatorProfiles.Count == 0)
				{
					if (_context != null)
					{
						_context.LogIn = true;
					}
					Open<DORLANIXVerification>();
				}
			}
		}

		void OnLoginEntryPressed(RememberedLoginEntry entry)
		{
			if (entry != null)
			{
				// A null entry does nothing; otherwise the menu closes before it switches the
				// login and reloads to the boot scene.
				Close();

				if (_accountService != null)
				{
					_accountService.SetMidatorLogin(entry.Profile);
				}
				
				_applicationReloadSignal?.Fire(SceneLocation.Boot);
			}
		}

		void OnLoginPressed()
		{
			if (_context != null)
			{
				_context.LogIn = true;
			}
			
			Open<DORLANIXVerification>();
		}
	}
}
