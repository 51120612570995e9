/*
 * Unity view for the debug panel: a main menu of named items, a container for submenus, a search
 * field that filters items by name, and a hidden double-tap gesture that opens the panel. Awake
 * creates the item list, hooks the quit button and search field, and disables the raycaster so the
 * hidden panel takes no pointer input. DebugService adds items through AddMenuItem, drives Display
 * and HideMenu, and listens to QuitButtonPressed. The view raises that event when the quit button
 * is pressed down. Every Display call fires the in-game menus signal.
 */
using System.Collections.Generic;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Game.Signals;
using Source.Game.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.Debugging
{
	internal sealed class DebugView : SBM.SBMBehaviour, IDebugView, IInitialize, ITickable
	{
		[SerializeField]
		private PressedButton _quitButton = null;

		[SerializeField]
		private TMP_InputField _searchInput = null;

		[SerializeField]
		private Transform _debugMenuContainer = null;

		[SerializeField]
		private Transform _mainMenuItemContainer = null;

		[SerializeField]
		private GameObject _mainMenuCanvasGroup = null;

		[SerializeField]
		private GameObject _debugViewCanvasGroup = null;

		[SerializeField]
		private GameObject _overallCanvasGroup = null;

		[SerializeField]
		private GameObject _menusCanvasGroup = null;

		[SerializeField]
		private Transform _canvasTransform = null;

		[SerializeField]
		private GraphicRaycaster _raycaster;

		[SerializeField]
		private Vector2 _doubleTapScreenRatio = default;

		[SerializeField]
		private float _doubleTapMaxDuration = 0;

		private List<DebugMenuItem> _items = null;
		private IDebugMenu _activeMenu = null;
		/// <summary>
		/// Start of the current double-tap window, in Time.time seconds; _doubleTapUp records that
		/// a release was seen inside it.
		/// </summary>
		private float _firstTapTime = 0;
		private bool _doubleTapUp = false;
		private InGameMenusSignal _inGameMenusSignal;

		public event UIPressedButtonHandler QuitButtonPressed;

		[Inject]
		private InGameMenusSignal InGameMenusSignal
		{
			set => _inGameMenusSignal = value;
		}

		public bool Visible => _debugViewCanvasGroup.activeSelf;

		/// <summary>
		/// Set by DebugService.ValidateAccess; the double-tap gesture is ignored while this is
		/// false.
		/// </summary>
		public bool Accessible { get; set; } = false;

		protected override void Awake()
		{
			base.Awake();
			_items = new List<DebugMenuItem>();

			if (_mainMenuCanvasGroup == null)
			{
				LogError("Main Menu canvas group reference not set! GameObject: {0}", name);
			}

			if (_mainMenuItemContainer == null)
			{
				LogError("Main menu item container reference not set! GameObject: {0}", name);
			}

			if (_debugMenuContainer == null)
			{
				LogError("debug menu container reference not set! GameObject: {0}", name);
			}

			if (_quitButton != null)
			{
				_quitButton.PointerDown += OnQuitButton;
			}
			else
			{
				LogError("quit button reference not set! GameObject: {0}", name);
			}

			if (_searchInput != null)
			{
				_searchInput.onValueChanged.AddListener(OnSearchChanged);
			}
			else
			{
				LogError("_searchInput not set! GameObject: {0}", name);
			}

			if (_debugViewCanvasGroup == null)
			{
				LogError("Debug view canvas group reference not set! GameObject: {0}", name);
			}

			if (_menusCanvasGroup == null)
			{
				LogError("menu canvas group reference not set! GameObject: {0}", name);
			}

			if (_canvasTransform == null)
			{
				LogError("Canvas transform reference not set! GameObject: {0}", name);
			}

			if (_raycaster != null)
			{
				_raycaster.enabled = false;
			}
			else
			{
				LogError("GraphicRaycaster reference not set! GameObject: {0}", name);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_quitButton != null)
			{
				_quitButton.PointerDown -= OnQuitButton;
			}

			_inGameMenusSignal = null;
		}

		public void Initialize()
		{
		}

		public void Tick()
		{
			if (!Visible)
			{
				var cam = Camera.main;
				if (cam == null || !Accessible)
				{
					return;
				}

				Vector2 normalized = cam.ScreenToViewportPoint(Input.mousePosition);
				// Viewport y grows upward, so this is a corner region left of ratio.x and above
				// ratio.y.
				if (normalized.x < _doubleTapScreenRatio.x && normalized.y > _doubleTapScreenRatio.y)
				{
					var pressed = Input.GetMouseButtonDown(0);
					var released = Input.GetMouseButtonUp(0);

					var diff = Time.time - _firstTapTime;
					// Example with a 0.5 s limit: the pointer enters the region at t=10 and the
					// window starts. A release at 10.2 sets _doubleTapUp, and a press at 10.35
					// opens the panel. After 10.5, the next frame in the region restarts the
					// window and clears the release.
					if (diff <= _doubleTapMaxDuration)
					{
						if (!_doubleTapUp && released)
						{
							_doubleTapUp = true;
						}
						else if (_doubleTapUp && pressed)
						{
							// Opens the panel here without going through DebugService.Display.
							Display();
							_firstTapTime = 0;
							_doubleTapUp = false;
						}
					}
					else
					{
						_firstTapTime = Time.time;
						_doubleTapUp = false;
					}
				}
			}
		}

		public void AddMenuItem(string name, DebugMenuItem item)
		{
			if (item != null)
			{
				_items.Add(item);
				item.Configure(name, _mainMenuItemContainer);
			}
		}

		public void Display(bool show = true)
		{
			if (!ReferenceEquals(_raycaster, null))
			{
				_raycaster.enabled = show;
			}

			if (_mainMenuCanvasGroup != null)
			{
				_mainMenuCanvasGroup.gameObject.SetActive(show);
			}

			if (_overallCanvasGroup != null)
			{
				_overallCanvasGroup.gameObject.SetActive(show);
			}

			if (_debugViewCanvasGroup != null)
			{
				_debugViewCanvasGroup.gameObject.SetActive(show);
			}

			// Any open submenu is collapsed, whether showing or hiding.
			DisplaySubMenu(show: false);

			// Let App know that the Debug overlay UI is active / inactive
			_inGameMenusSignal.Fire(InGameMenuSignalType.DebugService);
		}

		public void ShowMenu(IDebugMenu menu)
		{
			if (_activeMenu != null)
			{
				// A popup leaves the current non-popup menu open; any other menu hides it and
				// becomes the active one.
				if (!menu.Popup)
				{
					_activeMenu.Display(false);
				}
			}

			if (menu != null)
			{
				menu.Configure(_debugMenuContainer, _canvasTransform);
				menu.Display(true);
				if (!menu.Popup)
				{
					_activeMenu = menu;
				}
			}

			// The submenu container opens even for a popup.
			DisplaySubMenu();
		}

		public void ShowPopupMenu()
		{
			// Only the overall canvas group is turned on; the main menu and submenus keep their
			// state.
			if (_overallCanvasGroup != null)
			{
				_overallCanvasGroup.gameObject.SetActive(true);
			}
		}

		public void HideMenu()
		{
			DisplaySubMenu(false);
		}

		private void DisplaySubMenu(bool show = true)
		{
			if (_menusCanvasGroup != null)
			{
				_menusCanvasGroup.gameObject.SetActive(show);
			}
		}

		private static bool Contains(string item, string filter)
		{
			// Ordinal, case-insensitive substring test: the filter "gold" matches "AddGold".
			return item.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) > -1;
		}

		private void OnQuitButton()
		{
			QuitButtonPressed?.Invoke();
		}

		private void OnSearchChanged(string search)
		{
			var length = _items.Count;
			for (var i = 0; i < length; i++)
			{
				var item = _items[i];
				// A null or empty search shows every item; otherwise only items whose Name
				// contains the search stay active.
				if (string.IsNullOrEmpty(search))
				{
					item.gameObject.SetActive(true);
				}
				else
				{
					if (Contains(item.Name, search))
					{
						item.gameObject.SetActive(true);
					}
					else
					{
						item.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
