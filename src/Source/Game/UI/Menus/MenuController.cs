/*
 * Drives which menu screen is visible in response to RequestActiveMenuSignal, and keeps a stack of
 * visited screens with their contexts for back navigation. Each request flows through
 * DisplayScreen. It resolves Back to the entry beneath the top and redirects Home to Lobby once
 * the lobby has been shown. It then picks the side the screen enters from and the sound to play,
 * updates the stack and the back and chat buttons, and fires MenuChangedSignal. LateInitialize
 * must run after construction to hide every screen but the start one and issue the first Push.
 */
using System;
using System.Collections.Generic;
using Source.Core.Audio;
using Source.Core.ZalbenexClientService;
using Source.Game.UI.Chat;
using Source.Game.UI.Signals;
using SBM.DependencyInjection;
using SBM.Logging;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus
{
    /// <summary>
    /// Construction attaches the request handler and chat button listener, and Dispose detaches
    /// them, so the instance must be disposed to stop reacting to screen requests.
    /// </summary>
    public class MenuController : ILateInitialize, IDisposable
    {
        private ISBMLog _logger;
        private readonly List<MenuView> _screens;
        private RequestActiveMenuSignal _requestActiveMenuSignal = null;
        private MenuChangedSignal _menuChangedSignal;
        private NavigationToggleSignal _navigationToggleSignal;
        private IAudioService _audioService = null;
        private Button _chatButton = null;
        private GameObject _backButton = null;
        /// <summary>
        /// Starts as Home, so the first MenuChangeData reports Home as OldScreen even though
        /// nothing has been displayed yet.
        /// </summary>
        private ScreenId _currentScreen = ScreenId.Home;
        private AudioEvent _navForwardAudioEvent;
        private AudioEvent _navBackAudioEvent;
        private AudioEvent _navUpAudioEvent;
        private AudioEvent _navDownAudioEvent;
        /// <summary>
        /// Set once Lobby is displayed and not cleared anywhere in this class, so from then on
        /// every Home request is shown as Lobby.
        /// </summary>
        private bool _inLobby = false;
        private IChatMenuController _chatMenuController = null;
        private IZalbenexClientService _zalbenexClientService = null;
        private StartScreenContext _startScreenContext = null;

        /// <summary>
        /// Missing references are logged rather than thrown, so construction completes either way;
        /// the request handler and chat listener are attached only when their objects exist.
        /// </summary>
        public MenuController(StartScreenContext startScreenContext,
                              List<MenuView> screens,
                              RequestActiveMenuSignal setActiveMenuSignal,
                              MenuChangedSignal menuChangeSignal,
                              IAudioService audioService,
                              ISBMLog logger,
                              Button chatButton,
                              GameObject backButton,
                              AudioEvent navForwardAudioEvent,
                              AudioEvent navBackAudioEvent,
                              AudioEvent navUpAudioEvent,
                              AudioEvent navDownAudioEvent,
                              IChatMenuController chatMenuController,
                              IZalbenexClientService zalbenexClientService,
                              NavigationToggleSignal navigationToggleSignal)
        {
            _logger = logger;
            _requestActiveMenuSignal = setActiveMenuSignal;
            _screens = screens;
            _chatButton = chatButton;
            _backButton = backButton;
            _chatMenuController = chatMenuController;
            _audioService = audioService;
            _navForwardAudioEvent = navForwardAudioEvent;
            _navBackAudioEvent = navBackAudioEvent;
            _navUpAudioEvent = navUpAudioEvent;
            _navDownAudioEvent = navDownAudioEvent;
            _zalbenexClientService = zalbenexClientService;
            _navigationToggleSignal = navigationToggleSignal;
            
            if(startScreenContext != null)
                _startScreenContext = startScreenContext;

            if(menuChangeSignal != null)
                _menuChangedSignal = menuChangeSignal;
            else
                _logger.LogError("MenuChangeSignal is null!");

            if(_requestActiveMenuSignal != null)
                _requestActiveMenuSignal.Register(DisplayScreen);
            else
                _logger.LogError("MenusController SetActiveMenuSignal is null!");

            if(_audioService == null)
                _logger.LogError("MenusController's AudioService is null");

            if(_chatButton != null)
                _chatButton.onClick.AddListener(OnChatButtonPressed);
            else
                _logger.LogError("Chat button reference not set!");

            if(_chatMenuController == null)
                _logger.LogError("Chat menu controller reference is invalid!");

            if(_navigationToggleSignal == null)
                _logger.LogError("_navigationToggleSignal is null!");
        }

        /// <summary>
        /// Runs only when a start context was supplied. Hiding the other panels before firing the
        /// Push leaves the start screen as the only active one, and routing the Push through
        /// DisplayScreen makes it the first stack entry.
        /// </summary>
        public void LateInitialize()
        {
            if (_startScreenContext != null)
            {
                // Close all screens by default, except for the requested one 
                for (int i = 0; i < _screens.Count; ++i)
                {
                    // Null list entries are skipped here, as they are in GetMenuById.
                    if (_screens[i] != null && _screens[i].Id != _startScreenContext.Screen)
                        _screens[i].ActivatePanel(false);
                }

                _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, _startScreenContext.Screen);
            }
        }

        /// <summary>
        /// Detaches the handlers added in the constructor and drops references; _screens, the stack
        /// and the menu-changed signal are left as they are.
        /// </summary>
        public void Dispose()
        {
            if(_requestActiveMenuSignal != null)
                _requestActiveMenuSignal.UnRegister(new Action<ScreenTransitionType, ScreenId, bool, object>(DisplayScreen));

            if(_chatButton != null)
                _chatButton.onClick.RemoveListener(OnChatButtonPressed);

            _requestActiveMenuSignal = null;
            _audioService = null;
            _chatButton = null;
            _backButton = null;
            _chatMenuController = null;
            _navigationToggleSignal = null;
        }

        /// <summary>
        /// One stack entry, holding the screen id and the context object it was opened with; that
        /// context is restored when navigating back to it.
        /// </summary>
        struct ScreenStackData
        {
            public ScreenId ScreenID;
            public object Context;
        };

        /// <summary>
        /// The bottom entry is the root of the current navigation and the top entry is the latest
        /// Push or Pop target; Scroll replaces the whole stack with one entry.
        /// </summary>
        private List<ScreenStackData> _menuStack = new List<ScreenStackData>();

        

        /// <summary>
        /// Display a specified menu. if animate is true, transition between the menus according to the menu order in the menu's prefab
        /// </summary>
        /// <param name="transition">The type of transition to use when changing screens</param>
        /// <param name="requestedScreen">The ID of the menu to display</param>
        private void DisplayScreen(ScreenTransitionType transition, ScreenId requestedScreen, bool animate, object context)
        {
            // Back is only meaningful as a Pop, since only Pop can remove the top entry without
            // adding one.
            if (requestedScreen == ScreenId.Back && transition != ScreenTransitionType.Pop)
            {
                _logger.LogError("You cannot specify back as the screen for transition type: " + transition);
                return;
            }

            ScreenId screenToDisplay = requestedScreen;

            // Stack logic for back navigation
            if (requestedScreen == ScreenId.Back)
            {
                // Back shows the second-from-top entry. For example, stack [Home, Shop, Item]
                // gives Shop with Shop's saved context, and UpdateStack then removes Item, leaving
                // Shop on top. With a single entry there is nothing to return to.
                if(_menuStack.Count > 1)
                {
                    ScreenStackData data = _menuStack[_menuStack.Count - 2];
                    screenToDisplay = data.ScreenID;
                    context = data.Context;
                }
                else
                {
                    _logger.LogError("Trying to pop the root menu, this is not allowed");
                    return;
                }
            }

            if (screenToDisplay == ScreenId.Lobby)
            {
                // Set the in lobby flag to true if it wasn't
                _inLobby = true;
                // Displaying Lobby also turns chat on through the chat menu controller.
                _chatMenuController.AllowChat = true;
            }

            // Return to lobby if we hit the back button from home
            if(_inLobby && screenToDisplay == ScreenId.Home)
            {
                screenToDisplay = ScreenId.Lobby;
            }

            MenuView menuBeingDisplayed = GetMenuById(screenToDisplay);
            // Navigation is shown unless the target menu sets HideNavigation.
            if (menuBeingDisplayed != null && _navigationToggleSignal != null)
                _navigationToggleSignal.Fire(!menuBeingDisplayed.HideNavigation);

            // Without animation the screen always appears InView and no navigation sound plays.
            ScreenPlacement fromPlacement = ScreenPlacement.InView;
            if (animate)
            {
                ScreenTransitionType type = transition;
                // If the screen is already the root of the stack then use Pop instead of Scroll
                if(type == ScreenTransitionType.Scroll && _menuStack.Count > 0)
                {
                    if(_menuStack[0].ScreenID == screenToDisplay)
                        type = ScreenTransitionType.Pop;
                }

                // Re-requesting the screen already shown keeps it in place, whatever the
                // transition type.
                if (_currentScreen == screenToDisplay)
                {
                    fromPlacement = ScreenPlacement.InView;
                }
                else if(type == ScreenTransitionType.Scroll)
                {
                    // The root is read before UpdateStack runs, so the comparison uses the stack
                    // as it was. For example, root offset 0 and target offset 2 gives Below with
                    // the down sound, target offset -1 gives Above with the up sound, and equal
                    // offsets stay InView.
                    ScreenId rootScreen = _menuStack.Count > 0 ? _menuStack[0].ScreenID : _currentScreen;
                    MenuView rootMenu = GetMenuById(rootScreen);
                    if(rootMenu != null)
                    {
                        int rootOffset = rootMenu.VerticalOffset;
                        if (rootOffset == menuBeingDisplayed.VerticalOffset)
                        {
                            fromPlacement = ScreenPlacement.InView;
                        }
                        else if (rootOffset < menuBeingDisplayed.VerticalOffset)
                        {
                            fromPlacement = ScreenPlacement.Below;
                            _audioService.Play(_navDownAudioEvent);
                        }
                        else
                        {
                            fromPlacement = ScreenPlacement.Above;
                            _audioService.Play(_navUpAudioEvent);
                        }
                    }
                    else
                    {
                        _logger.LogError("Could not find root menu by its id:" + rootScreen);
                    }
                }
                else if (type == ScreenTransitionType.Push)
                {
                    // Push enters from the right and Pop from the left, each with its own sound.
                    // The adjusted type only affects placement and sound, while UpdateStack still
                    // receives the original transition.
                    fromPlacement = ScreenPlacement.Right;
                    _audioService.Play(_navForwardAudioEvent);
                }
                else if (type == ScreenTransitionType.Pop)
                {
                    fromPlacement = ScreenPlacement.Left;
                    _audioService.Play(_navBackAudioEvent);
                }
                else
                {
                    fromPlacement = ScreenPlacement.InView;
                    _logger.LogError("Unsupported screen transition");
                }
            }

            if (_chatButton != null)
                _chatButton.gameObject.SetActive(screenToDisplay == ScreenId.Lobby && _zalbenexClientService.Connected);

            // StackCount and OldScreen are captured before the stack and current screen are
            // updated, so listeners see the state prior to this change.
            MenuChangeData menuChangeData = new MenuChangeData
            {
                OldScreen = _currentScreen,
                NewScreen = screenToDisplay,
                FromPlacement = fromPlacement,
                Animate = animate,
                Context = context,
                StackCount = _menuStack.Count,
            };
            
            // The stack records requestedScreen, not screenToDisplay. A Back request therefore
            // removes the top without adding an entry, and a Home request redirected to Lobby is
            // stored as Home.
            UpdateStack(requestedScreen, context, transition);
            _currentScreen = screenToDisplay;
            // Must follow the _currentScreen assignment, because UpdateBackButton reads that field
            // to hide the button on Lobby.
            UpdateBackButton(menuBeingDisplayed.HideNavigation);

            if (_chatButton != null)
                _chatButton.gameObject.SetActive(screenToDisplay == ScreenId.Lobby && _zalbenexClientService.Connected);

            _menuChangedSignal.Fire(menuChangeData);
        }

        /// <summary>
        /// Push appends. Pop replaces the top entry with the new screen, or only removes it when
        /// the request was Back. Scroll resets the stack to the new screen alone. For example,
        /// [Home, Shop] with a Pop to Settings becomes [Home, Settings].
        /// </summary>
        private void UpdateStack(ScreenId newScreen, object menuContext, ScreenTransitionType transition)
        {
            switch (transition)
            {
                case ScreenTransitionType.Push:
                    _menuStack.Add(new ScreenStackData() { ScreenID = newScreen, Context = menuContext });
                    break;
                case ScreenTransitionType.Pop:
                    // The count check means a Pop on an empty stack just adds the new entry.
                    if(_menuStack.Count > 0)
                        _menuStack.RemoveAt(_menuStack.Count - 1);

                    if(newScreen != ScreenId.Back)
                        _menuStack.Add(new ScreenStackData() { ScreenID = newScreen, Context = menuContext });

                    break;
                case ScreenTransitionType.Scroll:
                    _menuStack.Clear();
                    _menuStack.Add(new ScreenStackData() { ScreenID = newScreen, Context = menuContext });
                    break;
                default:
                    _logger.LogError("Unsupported ScreenTransitionType: " + transition);
                    break;
            }
        }

        /// <summary>
        /// The back button shows only when there is an entry to return to (two or more), navigation
        /// is not hidden and the current screen is not Lobby.
        /// </summary>
        private void UpdateBackButton(bool hideNavigation)
        {
            if (_backButton != null)
            {
                bool show = _menuStack.Count > 1;
                _backButton.SetActive(!hideNavigation && show && _currentScreen != ScreenId.Lobby);
            }
        }

        /// <summary>
        /// Linear search that returns the first non-null view with the id, or null when none
        /// matches or the list is null or empty.
        /// </summary>
        private MenuView GetMenuById(ScreenId id)
        {
            MenuView menuView = null;
            if(_screens != null && _screens.Count > 0)
            {
                for (int i = 0; i < _screens.Count; ++i)
                {
                    MenuView currentScreen = _screens[i];
                    if(currentScreen != null && currentScreen.Id == id)
                    {
                        menuView = currentScreen;
                        break;
                    }
                }
            }

            return menuView;
        }

        /// <summary>
        /// The chat button opens chat only while Lobby is current; elsewhere a press does nothing.
        /// </summary>
        private void OnChatButtonPressed()
        {
            if (_currentScreen == ScreenId.Lobby)
                _chatMenuController.Display(true);
        }
    }
}
