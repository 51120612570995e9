/*
 * Gates a debug panel behind an admin check and lets the backquote key toggle it. Initialize hides
 * the injected view, listens for its quit button, and turns each DebugScripter script into a menu
 * item spawned from the factory. ValidateAccess must run once player data is cached, because
 * _accessible starts false and both Tick and Display refuse to show the panel until it is set.
 * ValidateAccess also passes the flag to the view, which gates its own gesture with it. Dispose
 * removes the quit listener.
 */
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Game.UI;
using UnityEngine;

namespace Source.Core.Debugging
{
	public sealed class DebugService : IDebugService, IInitialize, ITickable
	{
		public DebugService(IPlayerCache playerCache)
		{
			_playerCache = playerCache;
			if (_playerCache == null)
			{
				_logger?.LogError($"{nameof(_playerCache)} is not injected!");
			}
		}


		[Inject]
		public ISBMLog Logger
		{
			get => _logger;
			set => _logger = value;
		}


		[Inject]
		internal IDebugView View
		{
			get => _view;
			set => _view = value;
		}


		[Inject]
		public IClientAPIService APIService
		{
			get => _apiService;
			set => _apiService = value;
		}


		[Inject]
		public DebugMenuItemFactory DebugMenuItemFactory
		{
			get => _menuItemFactory;
			set => _menuItemFactory = value;
		}


		[Inject]
		internal DebugScripter DebugScripter
		{
			get => _scripter;
			set => _scripter = value;
		}


		[Inject]
		public Overlay Overlay
		{
			get => _overlay;
			set => _overlay = value;
		}


		public bool Visible => _visible;

		public void Initialize()
		{
			if (_view != null)
			{
				_view.Display(false);
				_view.QuitButtonPressed += OnQuitButtonPressed;
			}
			else
			{
				_logger.LogError($"view reference not injected!");
			}

			if (_menuItemFactory == null)
			{
				_logger.LogError($"Menu item factory reference not injected!");
			}

			if (_apiService == null)
			{
				_logger.LogError($"APIService not injected!");
			}

			if (_scripter != null)
			{
				var scripts = _scripter.Scripts;
				for (var i = 0; i < scripts.Count; i++)
				{
					if (_menuItemFactory == null)
					{
						continue;
					}

					var item = _menuItemFactory.Spawn();
					if (item != null && _view != null)
					{
						// Copied to a local so each item's closure runs its own script's handler.
						// Pressing an item closes the open submenu before the handler runs.
						var handler = scripts[i].Handler;
						item.MenuItemPressed += delegate { _view?.HideMenu(); handler?.Invoke(); };
						// The item's label is the handler's method name.
						_view.AddMenuItem(scripts[i].Handler.Method.Name, item);
					}
				}
			}
		}

		public void Tick()
		{
			if (_accessible)
			{
				if (Input.GetKeyDown(KeyCode.BackQuote))
				{
					Display(!_visible);
				}
			}
		}

		public void Dispose()
		{
			if (_view != null)
			{
				_view.QuitButtonPressed -= OnQuitButtonPressed;
			}

			_view = null;
			_playerCache = null;
		}

		public void ValidateAccess()
		{
			// A null cache yields false; otherwise admin rights come from the cached profile.
			_accessible = _playerCache != null && _playerCache.UserData.Profile.IsAdmin;
			_view.Accessible = _accessible;
		}

		public void Display(bool show)
		{
			// Showing needs access: Display(true) without admin rights leaves _visible false and
			// hides the view.
			_visible = show && _accessible;
			// The XOR calls the view only when its state differs from the requested one, so
			// repeated requests don't re-show the view or re-fire its signal.
			if (_view != null && (_visible ^ _view.Visible))
			{
				_view.Display(_visible);
			}
		}

		private void OnQuitButtonPressed()
		{
			Display(false);
		}

		private IDebugView _view;
		private DebugMenuItemFactory _menuItemFactory;
		private ISBMLog _logger;
		private bool _visible;
		private bool _accessible;
		private IClientAPIService _apiService;
		private DebugScripter _scripter;
		private IPlayerCache _playerCache;
		private Overlay _overlay;
	}
}
