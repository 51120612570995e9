/*
 * Drives the in-game navigation panel. It shows or hides the container canvas group and
 * background, selects one tab at a time, and turns the back and quit buttons into actions. Awake
 * wires the quit and tab handlers from serialized references and starts hidden. Initialize uses
 * the injected settings to hide feature-gated tabs and prepares the back-button delegate that
 * Display later attaches and detaches. The back button fires a GameBack event through the injected
 * navigation signal. Quit opens a confirmation box whose confirm callback reloads to the home
 * scene and disconnects, and a game-over state closes any open message box.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Neon;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Containers;
using NorviRio.Core;
using Source.Core.NeonService;
using Source.Core.Settings;
using Source.Core.ZalbenexClientService;
using Source.Core.Overlays;
using Source.Core.Connectivity;
using Source.Game.UI.Menus;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;

namespace Source.Game.UI.Navigation
{
    public sealed class NavigationBar : SBMBehaviour, INavigationBar, IInitialize, IDisplayable
    {
        #region Fields

        // Messagebox constants
        private const string QuitTitle = "Quit Game";
        private const string QuitDescription = "Are you sure you want to exit to menu?";
        /// <summary>
        /// Rich-text warning placed before QuitDescription when the player leaves a non-custom
        /// match that is still in progress, so the warning appears ahead of the question.
        /// </summary>
        private const string QuitPunishDescription = "<color=#FFFFFF>WARNING:<color=#999999>  You will <color=#FF1111>lose <color=#FFFFFF>Valor <color=#999999>if you leave while the game is still in session.  ";

        // Indices of tab buttons
        private const int SettingsButtonIndex = 2;
        /// <summary>
        /// Positions of the feature-gated tabs in _tabButtons; Initialize checks the array length
        /// before indexing either one.
        /// </summary>
        private const int InviteFriendButtonIndex = 1;

        // Injected
        private NavigationBarSignal _navigationSignal;

        // Internal
        private ApplicationReloadSignal _applicationReloadSignal;
        private IMessageBox _messageBox;
        private INeonService _neonService;
        private GameStateChangedSignal _gameStateChangedSignal;
        private BuildSettings _buildSettings;
        /// <summary>
        /// One delegate instance is reused, so the += and -= in Display and the -= in OnDestroy all
        /// refer to the same handler; it stays default until Initialize assigns it.
        /// </summary>
        private PressedButton.PointerDownHandler _onBackButtonPressed = default;

        #region Header: In Game References

        [Header("In Game References")]
        [SerializeField] private CanvasGroup _gameCanvasGroup = null;
        [SerializeField] private PressedButton _gameBackButton = null;
        [SerializeField] private PressedButton _quitButton = null;

        #endregion

        /// <summary>
        /// Index 0 is the tab Display selects when shown, index 1 is invite-friend and index 2 is
        /// settings.
        /// </summary>
        [SerializeField] private Menus.Leaderboard.TabButton[] _tabButtons = default;
        [SerializeField] private CanvasGroup _containerCanvasGroup = null;
        [SerializeField] private GameObject _background = null;

        #endregion

        #region Properties

        [Inject]
        public NavigationBarSignal NavigationSignal
        {
            get => _navigationSignal;
            set => _navigationSignal = value;
        }

        [Inject]
        public ApplicationReloadSignal ApplicationReloadSignal
        {
            get => _applicationReloadSignal;
            set => _applicationReloadSignal = value;
        }

        [Inject]
        public IMessageBox MessageBox
        {
            get => _messageBox;
            set => _messageBox = value;
        }

        [Inject] private IZalbenexClientService _zalbenexClientService { get; set; }
        [Inject] public INeonService NeonService { set => _neonService = value; }
        [Inject] public GameStateChangedSignal GameStateChangedSignal { get { return _gameStateChangedSignal; } set => _gameStateChangedSignal = value; }
        [Inject] private BuildSettings BuildSettings { set => _buildSettings = value; }

        /// <summary>
        /// True for any alpha above zero, so an alpha of 0.01 already counts as visible.
        /// </summary>
        public bool Visible => _containerCanvasGroup.alpha > 0;
        #endregion

        #region Methods

        /// <summary>
        /// Uses only serialized references; the container and background are hidden before any
        /// injected member is used.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_gameCanvasGroup == null)
            {
                LogError("Game canvas group reference not set! GameObject: {0}", name);
            }

            if (_containerCanvasGroup == null)
            {
                LogError("Container canvas group reference not set! GameObject: {0}", name);
            }

            if (_quitButton != null)
            {
                _quitButton.PointerDown += OnQuitButtonPressed;
            }
            else
            {
                LogError("_quitButton reference not set! GameObject: {0}", name);
            }

            // Register to all tab buttons
            for (int i = 0; i < _tabButtons.Length; i++)
            {
                // Tab handlers are added once here and removed only in OnDestroy, so they stay
                // attached through every show and hide.
                _tabButtons[i].TabButtonPressed += OnTabPressed;
            }

            _containerCanvasGroup.Display(false);
            _background.SetActive(false);
        }

        /// <summary>
        /// Logs missing injected members rather than throwing, then shows or hides the invite and
        /// settings tabs from feature flags in the build settings.
        /// </summary>
        public void Initialize()
        {
            if (_navigationSignal == null)
            {
                LogError("Navigation signal reference not injected!");
            }

            if (_applicationReloadSignal == null)
            {
                LogError("_applicationReloadSignal not injected!");
            }

            if (_messageBox == null)
            {
                LogError("Message box not found!");
            }

            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Register(OnGameStateChanged);
            }
            else { LogError("Game State Changed signal failed to be injected into NavigationBar"); }

            // Makes sure index 1 exists before toggling it; a one-element array logs an error
            // instead.
            if (1 < _tabButtons.Length)
            {
                _tabButtons[InviteFriendButtonIndex].gameObject.SetActive(_buildSettings.FeatureSettings.GameFriendInvite);
            }
            else { LogError("Invite friend button could not be found in the tab buttons"); }

            if (2 < _tabButtons.Length)
            {
                _tabButtons[SettingsButtonIndex].gameObject.SetActive(_buildSettings.FeatureSettings.Settings); // Settings buttons
            }
            else { LogError("Settings button could not be found in the tab buttons"); }

            // Display attaches this delegate on show, so it has to be assigned before the first
            // Display(true).
            _onBackButtonPressed = OnGameBackButtonPressed;

            // The bar starts with no tab selected; Display(true) later selects tab 0.
            DeselectAllTabs();
        }

        /// <summary>
        /// Detaches every handler this component added, then clears the injected references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unregister from events
            if (_gameBackButton != null)
            {
                _gameBackButton.PointerDown -= _onBackButtonPressed;
            }

            if (_quitButton != null)
            {
                _quitButton.PointerDown -= OnQuitButtonPressed;
            }

            _gameStateChangedSignal?.UnRegister(OnGameStateChanged);

            for (int i = 0; i < _tabButtons.Length; i++)
            {
                _tabButtons[i].TabButtonPressed -= OnTabPressed;
            }

            _navigationSignal = default;
            _applicationReloadSignal = default;
            _messageBox = default;
            _neonService = default;
            _gameStateChangedSignal = default;
            _buildSettings = default;
        }

        private void FireEvent(NavigationEventType type)
        {
            _navigationSignal?.Fire(type);
        }

        /// <summary>
        /// Showing attaches the back handler and selects the first tab, and hiding detaches it and
        /// deselects all tabs. For example, Display(true) then Display(false) leaves every tab
        /// deselected and removes this bar's handler from the back button.
        /// </summary>
        public void Display(bool show = true)
        {
            if (_containerCanvasGroup != null)
            {
                _containerCanvasGroup.Display(show);
            }

            _background.SetActive(show);

            if (show)
            {
                if (_gameBackButton != null)
                {
                    _gameBackButton.PointerDown += _onBackButtonPressed;
                }
                else { LogError("Game back button reference not set! GameObject: {0}", name); }

                // Requires at least one tab button, because index 0 is selected on every show.
                OnTabPressed(_tabButtons[0]);
            }
            else
            {
                if (_gameBackButton != null)
                {
                    _gameBackButton.PointerDown -= _onBackButtonPressed;
                }

                DeselectAllTabs();
            }
        }

        private void DeselectAllTabs()
        {
            for (int i = 0; i < _tabButtons.Length; i++)
            {
                _tabButtons[i].Deselect();
            }
        }

        /// <summary>
        /// Pressing the tab that is already selected only turns the background on. Pressing another
        /// tab selects it and deselects the rest: pressing tab 2 while tab 0 is selected leaves
        /// only tab 2 selected.
        /// </summary>
        private void OnTabPressed(Menus.Leaderboard.TabButton button)
        {
            // The cast to object makes this a plain reference check, so Unity's overloaded
            // equality for destroyed objects is not used.
            if ((object)_background != null)
            {
                _background.SetActive(true);
            }

            if (!button.IsSelected)
            {
                button.Select();

                // Deselect other buttons
                for (int i = 0; i < _tabButtons.Length; i++)
                {
                    if (_tabButtons[i] != button)
                    {
                        _tabButtons[i].Deselect();
                    }
                }
            }
        }

        private void OnGameBackButtonPressed()
        {
            FireEvent(NavigationEventType.GameBack);
        }

        /// <summary>
        /// Does nothing when no message box was injected.
        /// </summary>
        private void OnQuitButtonPressed()
        {
            if (_messageBox != null)
            {
                String description = QuitDescription;
                // If the multiplayer game is in progress, show the warning in red, and change the description
                if (_zalbenexClientService.LocalPlayer != null && !_zalbenexClientService.GameInstance.IsCustom &&
                    _zalbenexClientService.GameInstance.GameMode.State.IsInProgress())
                {
                    // For example, in a non-custom match that is still running, the box shows the
                    // Valor warning and then the usual exit question; custom games, or no local
                    // player, show the question alone.
                    description = QuitPunishDescription + description;
                }

                // The confirm callback requests a reload to the home scene and then disconnects
                // the Neon service; the disconnect runs whether or not the reload signal was
                // injected.
                _messageBox.Show(QuitTitle, description, MessageBoxType.ConfirmCancelX, "LEAVE", "CANCEL", () =>
                {
                    if (_applicationReloadSignal != null)
                    {
                        _applicationReloadSignal.Fire(SceneLocation.Home);
                    }

                    _neonService.Disconnect();
                });
            }
        }

        /// <summary>
        /// Closing on game over means a pending quit confirmation does not stay open past the end
        /// of the match.
        /// </summary>
        private void OnGameStateChanged(NorviRio.Core.GameState state)
        {
            if (state == NorviRio.Core.GameState.GameOver)
            {
                if (_messageBox != null)
                {
                    _messageBox.Close();
                }
                else { LogError("Message Box failed to be closed during the game over state"); }
            }
        }

        #endregion
    }
}
