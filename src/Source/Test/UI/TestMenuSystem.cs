/*
 * Drives the menu screens in the test scene. The constructor subscribes to
 * RequestActiveMenuSignal, and LateInitialize hides every listed screen. Each request is resolved
 * to a MenuView by id, falling back to the start screen; navigation visibility is toggled, and
 * MenuChangedSignal fires with the old and new screen. SetInitialScreen should run before the
 * first request, or the fallback uses the enum's default value.
 */
using System.Collections.Generic;
using SBM.Logging;
using SBM.DependencyInjection;
using Source.Game.UI.Signals;
using Source.Game.UI.Menus;

namespace Source.Test.UI
{
    public sealed class TestMenuSystem : ILateInitialize
    {
        private readonly ISBMLog _logger;

        private readonly List<MenuView> _screens;

        private readonly RequestActiveMenuSignal _setActiveMenuSignal;

        private MenuChangedSignal _menuChangedSignal;

        private NavigationToggleSignal _navigationToggleSignal;

        private bool _showOmniMenu;

        private ScreenId _startScreen;

        private ScreenId _currentScreen;

        public TestMenuSystem(ISBMLog logger, List<MenuView> screens, RequestActiveMenuSignal setActiveMenuSignal, MenuChangedSignal menuChangeSignal, NavigationToggleSignal navigationToggleSignal)
        {
            _logger = logger;
            _screens = screens;
            _setActiveMenuSignal = setActiveMenuSignal;
            _menuChangedSignal = menuChangeSignal;
            _navigationToggleSignal = navigationToggleSignal;

            // Without this registration no screen requests reach the system, so the null case is
            // only logged.
            if(_setActiveMenuSignal != null)
            {
                _setActiveMenuSignal.Register(OnScreenDisplayed);
            }
            else
            {
                _logger.LogError("MenusController SetActiveMenuSignal is null!");
            }
        }

        public void LateInitialize()
        {
            for(int i = 0; i < _screens.Count; i++)
            {
                if(_screens[i] != null)
                {
                    _screens[i].ActivatePanel(false);
                }
            }
        }

        public void SetInitialScreen(ScreenId screen)
        {
            _startScreen = screen;
        }

        /// <summary>
        /// The transition and animate arguments are ignored, and Animate is always sent as false.
        /// </summary>
        private void OnScreenDisplayed(ScreenTransitionType transition, ScreenId newScreen, bool animate, object menuContext)
        {
            //Start at the menu specified when game begins
            if(newScreen == ScreenId.None)
            {
                newScreen = _startScreen;
            }

            MenuView screenView = GetMenuById(newScreen);

            //If the requested screen doesn't exist on the controller, default it to the start screen
            if(screenView == null)
            {
                // If the start screen is also missing, screenView stays null. The navigation
                // toggle is then skipped, but MenuChangedSignal still fires with the start screen.
                newScreen = _startScreen;
                screenView = GetMenuById(newScreen);
            }

            if(screenView != null && _navigationToggleSignal != null)
            {
                // A screen with HideNavigation true fires false, which hides the navigation.
                _navigationToggleSignal.Fire(!screenView.HideNavigation);
            }

            _menuChangedSignal.Fire(new MenuChangeData()
            {
                OldScreen = _currentScreen,
                NewScreen = newScreen,
                Animate = false,
                Context = menuContext,
            });

            // Updated after firing so that the next change reports this screen as OldScreen.
            _currentScreen = newScreen;
        }

        /// <summary>
        /// Returns the first match in list order, or null when the list is null, empty or has no
        /// screen with that id.
        /// </summary>
        private MenuView GetMenuById(ScreenId id)
        {
            MenuView returnMenu = null;

            if(_screens != null && _screens.Count > 0)
            {
                for(int i = 0; i < _screens.Count; i++)
                {
                    MenuView menu = _screens[i];
                    if(menu != null && menu.Id == id)
                    {
                        returnMenu = menu;
                        break;
                    }
                }
            }
           
            return returnMenu;
        }
    }
}
