/*
 * Coordinates the in-game menus: the main view, the navigation bar, the chat menu and the emoji
 * panel. The constructor stores its dependencies, subscribes to view and signal events, and logs
 * each dependency that is missing. Handlers for the menu button and the scoreboard button are
 * attached only when the scene loader reports the gameplay scene. Three fields carry state between
 * handlers: _chatMenuFromInGame picks where closing chat returns to, _showChatButton holds the
 * chat setting that is applied on join, and _gameState makes the menu button ignored after game
 * over. Dispose removes the subscriptions and clears the references.
 */
using System;
using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Game.InputDevices;
using Source.Game.Signals;
using Source.Game.UI.Chat;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Navigation;
using Source.Game.UI.Scoreboard;
using SBM.Logging;
using UnityEngine;

namespace Source.Game.UI.InGameMenu
{
	public sealed class InGameMenuController : IInGameMenuController, IDisposable
	{
		private ISBMLog _logger;
		private IInGameMenuView _view;
		private INavigationBar _navigationBar;
		private NavigationBarSignal _navigationBarSignal;
		private ScoreboardController _scoreboardController;
		private IChatMenuController _chatMenuController;
		private EmojiMenu _emojiMenu;
		private InGameMenusSignal _inGameMenuSignal;

		/// <summary>
		/// True when chat was opened from the navigation bar, or while the main view was hidden.
		/// OnChatMenuClosed then shows the navigation bar instead of restoring the main view.
		/// </summary>
		private bool _chatMenuFromInGame;

		private JoinRequestGrantedSignal _joinedSignal;
		private LeftRoomSignal _leftSignal;
		private IZalbenexClientService _zalbenexClient;
		private GameStateChangedSignal _gameStateChangedSignal;
		private MenuButtonPressedSignal _menuButtonPressedSignal;
		private ISceneLoader _sceneLoader;

		/// <summary>
		/// Holds the latest player-chat setting. OnJoined applies it to the view, while OnLeft
		/// hides chat without changing it.
		/// </summary>
		private bool _showChatButton;
		
		private ShowPlayerChatMessageSignal _showPlayerChatMessageSignal;

		private GameState _gameState;

		// --------------------------------------------------------------------
		// Constructor
		// --------------------------------------------------------------------
		public InGameMenuController(
			ISBMLog logger, 
			IInGameMenuView view, 
			INavigationBar navigationBar, 
			NavigationBarSignal navigationBarSignal,
			ScoreboardController scoreboardController,
			IChatMenuController chatMenuController,
			EmojiMenu emojiMenu,
			JoinRequestGrantedSignal postEntitySpawnedSignal,
			LeftRoomSignal leftSignal,
			IZalbenexClientService zalbenexClient,
			GameStateChangedSignal gameStateChangedSignal,
			MenuButtonPressedSignal menuButtonPressedSignal,
			ShowPlayerChatMessageSignal showPlayerChatMessageSignal,
			UserSettingsData userSettingsData,
			InGameMenusSignal inGameMenusSignal,
			ISceneLoader sceneLoader
			)
		{
			_logger = logger;
			_view = view;
			_navigationBar = navigationBar;
			_navigationBarSignal = navigationBarSignal;
			_scoreboardController = scoreboardController;
			_chatMenuController = chatMenuController;
			_emojiMenu = emojiMenu;
			_joinedSignal = postEntitySpawnedSignal;
			_leftSignal = leftSignal;
			_zalbenexClient = zalbenexClient;
			_gameStateChangedSignal = gameStateChangedSignal;
			_menuButtonPressedSignal = menuButtonPressedSignal;
			_showPlayerChatMessageSignal = showPlayerChatMessageSignal;
			_inGameMenuSignal = inGameMenusSignal;

			// Stays Idle until the first GameStateChangedSignal arrives, so the menu button works
			// before any state is reported.
			_gameState = GameState.Idle;
			
			if (_view != null)
			{
				_view.ChatButtonPressed += OnChatButtonPressed;
				_view.EmojiButtonPressed += OnEmojiButtonPressed;
			}
			else
			{
				_logger.LogError("In game view reference not injected!");
			}
			if (_navigationBar == null)
			{
				_logger.LogError("Navigation bar reference not injected!");
			}
			if (_navigationBarSignal != null)
			{
				_navigationBarSignal.Register(OnNavigationBarPressed);
			}
			else
			{
				_logger.LogError("Navigation bar signal not injected!");
			}
			if(_scoreboardController == null)
			{
				_logger.LogError("Scoreboard controller reference not injected!");
			}
			if (_chatMenuController != null)
			{
				_chatMenuController.MenuOpened+= OnChatMenuOpened;
				_chatMenuController.MenuClosed += OnChatMenuClosed;
			}
			else
			{
				_logger.LogError("chat menu controller reference not injected!");
			}
			if (_joinedSignal != null)
				_joinedSignal.Register(OnJoined);
			else
				_logger.LogError("_postEntitySpawnedSignal not injected!");
			if (_leftSignal != null)
				_leftSignal.Register(OnLeft);
			else
				_logger.LogError("_entityDespawnedSignal not injected!");
			if (_zalbenexClient == null)
			{
				_logger.LogError("_zalbenexClient not injected!");
			}
			if (_gameStateChangedSignal != null)
			{
				_gameStateChangedSignal.Event += OnGameStateChangedSignal;
			}
			else
			{
				_logger.LogError("Game state changed signal not found!");
			}

			_sceneLoader = sceneLoader;
			_sceneLoader.SceneChanged += OnSceneChanged;

			if (_showPlayerChatMessageSignal != null)
			{
				_showPlayerChatMessageSignal.Event += OnShowPlayerChatMesssage;
				// Applies the saved chat setting right away so the view's chat button is correct
				// before the signal ever fires. userSettingsData is used only here.
				OnShowPlayerChatMesssage(userSettingsData.GameplaySettingsData.Chat);
			}
			else
			{
				_logger.LogError("Show Player chat message signal was not injected!");
			}

			if (_inGameMenuSignal == null)
			{
				_logger.LogError($"{nameof(_inGameMenuSignal)} not injected!");
			}
		}

		private void OnSceneChanged(string oldScene, string newScene)
		{
			// These handlers are attached only on entering the gameplay scene. Removing each
			// handler before adding it keeps a single subscription when gameplay loads again, so
			// one press never runs a handler twice.
			if (newScene == SceneNames.Gameplay)
			{
				if (_menuButtonPressedSignal != null)
				{
					_menuButtonPressedSignal.Event -= OnMenuButtonPressed;
					_menuButtonPressedSignal.Event += OnMenuButtonPressed;
				}
				else
				{
					_logger.LogError("menu button pressed signal not injected!");
				}
				if (_view != null)
				{
					_view.ScoreboardButtonPressed -= OnScoreboardButtonPressed;
					_view.ScoreboardButtonPressed += OnScoreboardButtonPressed;
				}
			}
		}

		public void Dispose()
		{
			if (_view != null)
			{
				_view.ChatButtonPressed -= OnChatButtonPressed;
				_view.EmojiButtonPressed -= OnEmojiButtonPressed;
				_view.ScoreboardButtonPressed -= OnScoreboardButtonPressed;
			}

			_chatMenuController.MenuOpened -= OnChatMenuOpened;
			_chatMenuController.MenuClosed -= OnChatMenuClosed;

			if (_joinedSignal != null)
				_joinedSignal.UnRegister(OnJoined);
			if (_leftSignal != null)
				_leftSignal.UnRegister(OnLeft);
			if (_gameStateChangedSignal != null)
			{
				_gameStateChangedSignal.Event -= OnGameStateChangedSignal;
			}
			_menuButtonPressedSignal.Event -= OnMenuButtonPressed;
			_showPlayerChatMessageSignal.Event -= OnShowPlayerChatMesssage;
			
			if (_sceneLoader != null)
			{
				_sceneLoader.SceneChanged -= OnSceneChanged;
			}

			// Clearing the references after unsubscribing lets these objects be collected even if
			// this controller is kept alive.
			_view = null;
			_navigationBar = null;
			_navigationBarSignal = null;
			_scoreboardController = null;
			_emojiMenu = null;
			_leftSignal = null;
			_joinedSignal = null;
			_zalbenexClient = null;
			_gameStateChangedSignal = null;
			_menuButtonPressedSignal = null;
			_inGameMenuSignal = null;
			_sceneLoader = null;
		}

		/// <summary>
		/// Hides the main view, shows the given panel and, unless told not to, also shows the
		/// navigation bar. The IDisplayable constraint lets the bar and the chat controller both
		/// pass through here.
		/// </summary>
		private void ShowSubMenu<T>(T panel, bool showNavigationBar = true) where T : IDisplayable
		{
			if (_view != null)
			{
				_view.Display(false);
			}

			if(panel != null)
			{
				panel.Display();
			}

			if (showNavigationBar)
			{
				_navigationBar.Display(true);
			}
		}

		private void CloseSubMenu<T>(T panel) where T : IDisplayable
		{
			if (_view != null)
			{
				_view.Display(true);
			}
			if (panel != null)
			{
				panel.Display(false);
			}
		}

		private void ShowChatMenu(bool inGameMenu)
		{
			ShowSubMenu(_chatMenuController, false);
			// Set after ShowSubMenu: it is true when chat is opened from the bar's GameChat action
			// and false when opened from the view's chat button.
			_chatMenuFromInGame = inGameMenu;
		}

		private void OnScoreboardButtonPressed()
		{
			// The scoreboard opens by showing the navigation bar itself as the submenu.
			// showNavigationBar is false because the panel already is the bar.
			ShowSubMenu(_navigationBar, false);
			_inGameMenuSignal.Fire(InGameMenuSignalType.NavigationBar);
		}

		private void OnEmojiButtonPressed()
		{
			// Toggles the panel: it is shown when it reports hidden and hidden when it reports
			// shown.
			_emojiMenu.Display(!_emojiMenu.Visible);
		}

		private void OnChatButtonPressed()
		{
			ShowChatMenu(false);
		}

		private void OnChatMenuOpened()
		{
			// Recomputed from what is on screen when chat opens. For example, if the main view is
			// visible and the bar hidden, the flag is false and closing chat restores the main
			// view. If the view is hidden or the bar visible, the flag is true and closing chat
			// shows the bar.
			_chatMenuFromInGame = !_view.Visible;

			if (_navigationBar.Visible)
			{
				_chatMenuFromInGame = true;
			}
		}

		private void OnNavigationBarPressed(NavigationEventType type)
		{
			switch (type)
			{
				// GameBack restores the main view and hides the bar, then fires the same signal
				// type as opening the scoreboard.
				case NavigationEventType.GameBack:
					CloseSubMenu(_navigationBar);
					_inGameMenuSignal.Fire(InGameMenuSignalType.NavigationBar);
					break;
				case NavigationEventType.GameChat:
					ShowChatMenu(true);
					break;
			}
		}

		private void OnChatMenuClosed()
		{
			if (!_chatMenuFromInGame)
			{
				// Chat was opened from the main view, so closing it brings that view back.
				CloseSubMenu(_chatMenuController);
			}
			else
			{
				if (_view != null)
				{
					_view.Display(false);
				}

				if (_navigationBar != null)
				{
					_navigationBar.Display();
				}
			}
		}
		private void OnRoundOver()
		{
			if (_view != null)
			{
				_view.Display(false);
			}
		}

		private void OnJoined(int localPlayerID)
		{
			if (_view != null)
			{
				_view.SetChat(_showChatButton);
			}
		}

		private void OnLeft()
		{
			if (_view != null)
			{
				_view.SetChat(false);
			}
		}

		private void OnGameStateChangedSignal(GameState gameState)
		{
			_gameState = gameState;
			
			// Hides the main view once the game is over. OnMenuButtonPressed also ignores presses
			// from then on.
			if (_gameState == GameState.GameOver)
			{
				_view.Display(false);
			}
		}

		private void OnMenuButtonPressed()
		{
			_logger.Log($"InGameMenuController: GAME STATE {_gameState}");
			if (_gameState != GameState.GameOver)
			{
				// The menu button toggles between states. When the signal reports the scoreboard
				// is not open, it takes the scoreboard-button path; otherwise it takes the same
				// path as the bar's GameBack.
				if (!_inGameMenuSignal.InScoreboardMenu)
				{
					_logger.Log("CALLING ONSCOREBOARDPRESSED");
					OnScoreboardButtonPressed();
				}
				else
				{
					_logger.Log("CALLING ONNAVIGATIONBARPRESSED");
					OnNavigationBarPressed(NavigationEventType.GameBack);
				}
			}
		}

		private void OnShowPlayerChatMesssage(bool showPlayerChat)
		{
			// Stores the setting for later joins and also applies it to the view at once.
			_showChatButton = showPlayerChat;
			_view.SetChat(_showChatButton);
		}
	}
}
