/*
 * Drives an in-game chat overlay. It turns received chat, player spawn and despawn events and room
 * changes into pooled ChatEntry lines, keeps them in a capped history list, and opens a text input
 * when Return is pressed. Tick polls for the key and calls Display, which shows the view, pauses
 * entry timers and starts the GetText coroutine; GetText waits for the view to close, trims the
 * typed text and fires it on the send signal. Incoming lines go through AddEntry, which recycles
 * the oldest entry once the cap is reached, and then UpdateEntryVisibility hides all but the
 * newest few. Flags such as _processingInput, _hideChatMenu, _showPlayerChatMessages and
 * _showJoins are set by signal handlers and decide what Tick and the handlers do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using NorviRio.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Game.Signals;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using IDataService = Source.Core.WebServices.IDataService;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using UnityEngine.EventSystems;

namespace Source.Game.UI.Chat
{
    public sealed class ChatMenuController : IChatMenuController, ITickable
    {
        /// <summary>
        /// Duration handed to ChatEntry.SetText for player and command messages; join and leave
        /// notices use SystemNoticeTime instead.
        /// </summary>
        private const float ChatDisplayTime = 10.0f;
        /// <summary>
        /// Cap on _history: when AddEntry finds 10 entries, it despawns the oldest (index 0) before
        /// appending the new one.
        /// </summary>
        private const int MaxChatlines = 10;
        /// <summary>
        /// Typed messages longer than this are cut to their first 80 characters in GetText; it is
        /// also the starting capacity of _messageBuilder.
        /// </summary>
        private const int MaxMessageSize = 80;
        private const float SystemNoticeTime = 10.0f;
        private const float SystemWarningTime = 10.0f;
        /// <summary>
        /// Starts every join and leave notice, giving lines such as "&gt; &lt;player name&gt; left
        /// the game".
        /// </summary>
        private static readonly string SystemNotificationPrefix = "> ";
        private static readonly string JoinAlphaMessage = "joined team Alpha";
        private static readonly string JoinBravoMessage = "joined team Bravo";
        private static readonly string GenericJoinMessage = "joined the game";
        private static readonly string LeftMessage = "left the game";
        private static readonly string ColonSeparator = ": ";
        private static readonly string SpaceSeparator = " ";
        
        public event UIPressedButtonHandler MenuClosed;
        public event UIPressedButtonHandler MenuOpened;

        /// <summary>
        /// Right offset of the entry prefab's RectTransform, read once in the constructor;
        /// OnPowerUpHUDOccupiedSpaceChangedSignal subtracts the HUD width from it. It stays 0 if
        /// the prefab has no RectTransform.
        /// </summary>
        private readonly float _chatEntryInitialWidth;
        /// <summary>
        /// Number of entries UpdateEntryVisibility leaves shown: 4 in the gameplay scene and 2 in
        /// any other scene, based on the scene last reported to OnSceneChanged.
        /// </summary>
        private int MaxVisibleChatLine => _currentScene == SceneNames.Gameplay ? 4 : 2;

        private ISBMLog _logger;
        private ChatMessageReceivedSignal _chatMessageReceivedSignal;
        private PostFacadeSpawnedSignal _postEntitySpawnedSignal;
        private EntityDespawnedSignal _entityDespawnedSignal;
        private SendChatMessageSignal _sendChatMessageSignal;
        private SendChatWindowToggledSignal _sendChatWindowToggledSignal;
        private JoinedRoomSignal _joinedRoomSignal;
        private LeftRoomSignal _leftRoomSignal;
        private PowerUpHUDOccupiedSpaceChangedSignal _powerUpHUDOccupiedSpaceChangedSignal;
        private GameStateChangedSignal _gameStateChangedSignal;
        private ISceneLoader _sceneLoader;
        private NavigationToggleSignal _navigationToggleSignal;
        
        private IChatMenuView _view;

        private IFactory<ChatEntry> _pool;

        private Color _localUserChatColor;
        private Color _cheatChatColor;
        private Color _otherChatColors;
        private List<ChatEntry> _history;
        /// <summary>
        /// Handle of the running GetText coroutine. Display stops it before starting a new one so
        /// that only one routine reads the input.
        /// </summary>
        private SBMCoroutine _textRoutine;
        private ICoroutine _coroutineService;
        private StringBuilder _messageBuilder;
        private Color _playerStateColor;
        /// <summary>
        /// Set by Display(true) and cleared when GetText finishes or ForceChatMenuClose runs; while
        /// it is set, Tick will not reopen the input.
        /// </summary>
        private bool _processingInput;
        private GameState _previousGameState;
        private string _currentScene;
        /// <summary>
        /// Gates join notices only. It is set on entering the gameplay scene and cleared on leaving
        /// a room or when a round starts after GameOver; leave notices are not gated by it.
        /// </summary>
        private bool _showJoins;
        public bool Visible => _view != null && _view.Visible;
        /// <summary>
        /// Cleared by OnGameStateChangedSignal on GameOver; within this class, only this setter
        /// sets it back to true.
        /// </summary>
        public bool AllowChat {
            get => _allowChat;
            set => _allowChat = value;
        }

        private IZalbenexClientService _zalbenexClientService;
        private HideChatMenuSignal _hideChatMenuSignal;
        /// <summary>
        /// When true, Display keeps the view hidden and new entries get a zero duration.
        /// </summary>
        private bool _hideChatMenu;
        /// <summary>
        /// Starts from the user's gameplay chat setting and is updated by
        /// ShowPlayerChatMessageSignal. It blocks both opening the input and showing non-command
        /// messages.
        /// </summary>
        private bool _showPlayerChatMessages;
        private ShowPlayerChatMessageSignal _showPlayerChatMessageSignal;
        private IPlayerCache _playerCache;
        private InGameMenusSignal _ingameMenusSignal;
        private EventSystem _eventSystem;
        private bool _allowChat;
        
        
        /// <summary>
        /// Stores each dependency and subscribes the handlers. A missing dependency is logged
        /// rather than thrown, so the controller is still built when wiring is partial.
        /// </summary>
        public ChatMenuController (ChatEntry chatEntryPrefab,
                                   ISBMLog logger,
                                   IChatMenuView view,                                                                
                                   IFactory<ChatEntry> factory,
                                   ICoroutine coroutine,
                                   IDataService dataService,
                                   CustomColors customColors, 
                                   SendChatMessageSignal sendChatMessageSignal,
                                   ChatMessageReceivedSignal chatMessageReceivedSignal,
                                   SendChatWindowToggledSignal sendChatWindowToggledSignal,
                                   PostFacadeSpawnedSignal postEntitySpawnedSignal,
                                   EntityDespawnedSignal entityDespawnedSignal,
                                   JoinedRoomSignal joinedRoomSignal,
                                   LeftRoomSignal leftRoomSignal,
                                   PowerUpHUDOccupiedSpaceChangedSignal powerUpHUDOccupiedSpaceChangedSignal,
                                   GameStateChangedSignal gameStateChangedSignal,
                                   ISceneLoader sceneLoader,
                                   NavigationToggleSignal navigationToggleSignal,
                                   IZalbenexClientService zalbenexClientService,
                                   HideChatMenuSignal hideChatMenuSignal,
                                   UserSettingsData userSettingsData,
                                   ShowPlayerChatMessageSignal showPlayerChatMessageSignal,
                                   IPlayerCache playerCache,
                                   InGameMenusSignal inGameMenusSignal,
                                   EventSystem eventSystem)
        {
            _logger = logger;
            _view = view;
            _pool = factory;
            _coroutineService = coroutine;
            _sendChatMessageSignal = sendChatMessageSignal;
            _chatMessageReceivedSignal = chatMessageReceivedSignal;
            _postEntitySpawnedSignal = postEntitySpawnedSignal;
            _entityDespawnedSignal = entityDespawnedSignal;
            _sendChatWindowToggledSignal = sendChatWindowToggledSignal;
            _joinedRoomSignal = joinedRoomSignal;
            _leftRoomSignal = leftRoomSignal;
            _powerUpHUDOccupiedSpaceChangedSignal = powerUpHUDOccupiedSpaceChangedSignal;
            _gameStateChangedSignal = gameStateChangedSignal;
            _sceneLoader = sceneLoader;
            _navigationToggleSignal = navigationToggleSignal;
            _zalbenexClientService = zalbenexClientService;

            _localUserChatColor = customColors.Yellow;
            _otherChatColors = customColors.White;
            _playerStateColor = customColors.LightGrey;
            _cheatChatColor = customColors.Blue;

            _history = new List<ChatEntry>();
            _messageBuilder = new StringBuilder(MaxMessageSize);

            _hideChatMenuSignal = hideChatMenuSignal;
            _hideChatMenu = false;
            _allowChat = true;
            
            _showPlayerChatMessageSignal = showPlayerChatMessageSignal;
            _playerCache = playerCache;
            _ingameMenusSignal = inGameMenusSignal;
            _eventSystem = eventSystem;

            // Only the prefab's right offset is read here; the actual resizing happens in
            // OnPowerUpHUDOccupiedSpaceChangedSignal.
            if (chatEntryPrefab.transform is RectTransform rectTransform)
                _chatEntryInitialWidth = rectTransform.offsetMax.x;
            else
                _logger.LogError("Injected ChatEntry prefab does not contain a RectTransform!");

            if (_chatMessageReceivedSignal != null)
                _chatMessageReceivedSignal.Register(OnMessageReceived);
            else
                _logger.LogError("_chatMessageReceivedSignal not injected!");
            
            if (_postEntitySpawnedSignal != null)
                _postEntitySpawnedSignal.Register(OnEntitySpawned);
            else
                _logger.LogError("_postEntitySpawnedSignal not injected!");
            
            if (_entityDespawnedSignal != null)
                _entityDespawnedSignal.Register(OnEntityDespawned);
            else
                _logger.LogError("_entityDespawnedSignal not injected!");
            
            if (_view != null) _view.CloseButton += OnViewCloseButtonPressed;
            else _logger.LogError("View reference not injected!");
            
            if (_pool == null) _logger.LogError("pool reference not injected");

            if (_coroutineService == null) _logger.LogError("Coroutine service not injected!");
            
            if (_sendChatMessageSignal == null) _logger.LogError("_sendChatMessageSignal not injected!");

            if (_sendChatWindowToggledSignal == null) _logger.LogError("_sendChatWindowToggledSignal not injected!");
            
            if (_joinedRoomSignal != null)
                _joinedRoomSignal.Register(OnJoinedRoom);
            else
                _logger.LogError("_joinedRoomSignal not injected!");

            if (_leftRoomSignal != null)
                _leftRoomSignal.Register(OnLeftRoom);
            else
                _logger.LogError("_leftRoomSignal not injected!");
            
            if (_powerUpHUDOccupiedSpaceChangedSignal != null)
                _powerUpHUDOccupiedSpaceChangedSignal.Register(OnPowerUpHUDOccupiedSpaceChangedSignal);
            else
                _logger.LogError("_powerUpHUDOccupiedSpaceChangedSignal not injected!");
            
            if (_gameStateChangedSignal != null)
                _gameStateChangedSignal.Register(OnGameStateChangedSignal);
            else
                _logger.LogError("_gameStateChangedSignal not injected!");
            
            if (_sceneLoader != null)
                _sceneLoader.SceneChanged += OnSceneChanged;
            else
                _logger.LogError("_sceneLoader not injected!");
            
            if (_navigationToggleSignal != null)
                _navigationToggleSignal.Register(OnNavToggled);
            else
                _logger.LogError("_navigationToggleSignal not injected!");

            if (_zalbenexClientService == null)
                _logger.LogError($"{nameof(_zalbenexClientService)} is not injected!");

            if (_hideChatMenuSignal != null)
                _hideChatMenuSignal.Event += OnHideChatMenuSignal;
            else
                _logger.LogError("Hide chat menu signal is not injected!");

            // The setting is read once here; later changes reach the controller through
            // OnShowPlayerChatMessage.
            if (userSettingsData != null)
                _showPlayerChatMessages = userSettingsData.GameplaySettingsData.Chat;
            else
                _logger.LogError("User settings data not injected!");
            
            if (_showPlayerChatMessageSignal != null)
                _showPlayerChatMessageSignal.Event += OnShowPlayerChatMessage;
            else
                _logger.LogError("Show player chat message signal not injected!");

            if (_playerCache == null)
                _logger.LogError("Player cache not injected!");

            if (_ingameMenusSignal == null)
                _logger.LogError("In game menu signal not injected!");

            if (_eventSystem == null)
                _logger.LogError("Event system not injected!");
        }
        
        /// <summary>
        /// Opens the input on the frame Return is pressed, but only if the client is connected,
        /// chat is allowed, the view is hidden, no input is pending, player messages are enabled
        /// and the menu is not hidden. For example, pressing Return again while GetText still runs
        /// does nothing because _processingInput is true.
        /// </summary>
        public void Tick()
        {
          if (_zalbenexClientService.Connected &&
              _allowChat &&
              Input.GetKeyDown(KeyCode.Return) &&
              _view != null &&
              !_view.Visible &&
              !_processingInput &&
              _showPlayerChatMessages &&
              !_hideChatMenu)
          {
              Display();
              MenuOpened?.Invoke();
          }
        }
        
        /// <summary>
        /// Undoes every subscription made in the constructor, returns history entries to the pool,
        /// and drops the references so that later Display and AddEntry calls find null fields and
        /// do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_textRoutine != null && _textRoutine.IsRunning)
                _textRoutine.Stop();
            
            if (_chatMessageReceivedSignal != null)
                _chatMessageReceivedSignal.UnRegister(OnMessageReceived);
            
            if (_postEntitySpawnedSignal != null)
                _postEntitySpawnedSignal.UnRegister(OnEntitySpawned);
            
            if (_entityDespawnedSignal != null)
                _entityDespawnedSignal.UnRegister(OnEntityDespawned);

            if (_joinedRoomSignal != null)
                _joinedRoomSignal.UnRegister(OnJoinedRoom);

            if (_leftRoomSignal != null)
                _leftRoomSignal.UnRegister(OnLeftRoom);

            if (_navigationToggleSignal != null)
                _navigationToggleSignal.UnRegister(OnNavToggled);
            
            if (_powerUpHUDOccupiedSpaceChangedSignal != null)
                _powerUpHUDOccupiedSpaceChangedSignal.UnRegister(OnPowerUpHUDOccupiedSpaceChangedSignal);

            if (_gameStateChangedSignal != null)
                _gameStateChangedSignal.UnRegister(OnGameStateChangedSignal);
            
            if (_sceneLoader != null)
                _sceneLoader.SceneChanged -= OnSceneChanged;
            
            // Entries are despawned one by one before the pool itself is cleared.
            if (_history != null && _history.Count > 0)
            {
                for (int i = 0; i < _history.Count; i++)
                    _pool.Despawn(_history[i]);
                
                _history.Clear();
            }
            
            if (_pool != null) 
                _pool.Clear();
            
            if (_view != null)
                _view.CloseButton -= OnViewCloseButtonPressed;

            if (_textRoutine != null && _textRoutine.IsRunning) 
                _textRoutine.Stop();

            _hideChatMenuSignal.Event -= OnHideChatMenuSignal;
            _showPlayerChatMessageSignal.Event -= OnShowPlayerChatMessage;
            
            _textRoutine = null;
            _pool = null;
            _view = null;
            _entityDespawnedSignal = null;
            _postEntitySpawnedSignal = null;
            _chatMessageReceivedSignal = null;
            _sendChatWindowToggledSignal = null;
            _joinedRoomSignal = null;
            _leftRoomSignal = null;
            _navigationToggleSignal = null;
            _hideChatMenuSignal = null;
            _showPlayerChatMessageSignal = null;
            _playerCache = null;
            _ingameMenusSignal = null;
        }

        public void Display(bool show = true)
        {
            if (_view != null)
            {
                // The XOR is true only when the requested state differs from the current one. For
                // example, Visible=false and show=true fires the Chat menu signal once and shows
                // the view, while a second Display(true) call skips this block. With _hideChatMenu
                // set, the view stays hidden even on show.
                if (_view.Visible ^ show)
                {
                    _ingameMenusSignal.Fire(InGameMenuSignalType.Chat);
                    _view.Display(show && !_hideChatMenu);
                }

                // Opening shows every history entry and pauses its timer, so that lines stay up
                // while the player types; the input routine is restarted from scratch.
                if (show && _coroutineService != null)
                {
                    _processingInput = true;

                    if (_textRoutine != null && _textRoutine.IsRunning)
                        _textRoutine.Stop();

                    _textRoutine = _coroutineService.SBMStartCoroutine(GetText());

                    for (int i = 0; i < _history.Count; i++)
                    {
                        ChatEntry entry = _history[i];

                        if (entry != null)
                        {
                            entry.Display(true);
                            entry.PauseTimer();
                        }
                    }
                }
                
                // Closing resumes timers only for entries still visible, so entries that were
                // hidden earlier stay hidden.
                if (!show && _history != null && _history.Count > 0)
                {
                    for (int i = 0; i < _history.Count; i++)
                    {
                        ChatEntry entry = _history[i];
                        
                        if (entry != null && entry.Visible)
                            entry.ResumeTimer();
                    }
                }
            }

            // Fires with the requested state even when _view is null.
            _sendChatWindowToggledSignal?.Fire(show);
        }
        
        
        /// <summary>
        /// Shows the input and polls once per frame until the view is hidden, for example by the
        /// close button. It then reads the typed text and fires it if it is non-empty.
        /// ForceChatMenuClose stops this routine first, so text typed before a forced close is
        /// never sent.
        /// </summary>
        private IEnumerator GetText()
        {
            if (_view != null)
            {
                _view.Display();
                _view.ShowInput(true);

                while (_view.Visible)
                    yield return null;
                
                _view.ShowInput(false);

                string chatMessage = _view.GetChatMessage();
                
                if (!string.IsNullOrEmpty(chatMessage))
                {
                    // For example, a 95-character message is sent as its first 80 characters.
                    if (chatMessage.Length > MaxMessageSize)
                         chatMessage = chatMessage.Substring(0, MaxMessageSize);
                     
                    _sendChatMessageSignal?.Fire(chatMessage);
                }

                // Clearing the flag lets Tick open the input again on the next Return press.
                _processingInput = false;
            }
        }

        /// <summary>
        /// Spawns an entry, makes room if the history is full, sets its text and timer, appends it
        /// to both the history and the view, and then reapplies the visible-line limit. If the
        /// view, history or pool is null, or the pool returns null, it does nothing.
        /// </summary>
        private void AddEntry(string message, Color color, float duration)
        {
            if (_view != null && _history != null && _pool != null)
            {
                ChatEntry entry = _pool.Spawn();
                
                if (entry != null)
                {
                    if (_history.Count >= MaxChatlines) // Remove oldest entry and re-add.
                    {
                        ChatEntry toRemove = _history[0];

                        if (toRemove != null)
                        {
                            // The old entry's timer is reset and cancelled, and the entry is
                            // detached from the view's hierarchy, before it goes back to the pool.
                            toRemove.ResetTimer();
                            toRemove.CancelTimer();
                            
                            if (toRemove.transform != null)
                                toRemove.transform.SetParent(null);
                            
                            _history.Remove(toRemove);
                            _pool.Despawn(toRemove);
                        }
                    }
                    
                    // With the chat menu hidden, the entry gets a duration of 0 instead of the
                    // requested one.
                    entry.SetText(message, color, _hideChatMenu ? 0 : duration);

                    if (!_view.Visible) // Only do this if we're not displaying the chat menu; keep the message forever if we're decided to check it.
                        entry.ResumeTimer();
                    
                    _history.Add(entry);
                    _view.Add(entry);
                    
                    UpdateEntryVisibility();
                }
            }
        }

        /// <summary>
        /// Walks from the newest entry to the oldest, counting visible ones. Once the count passes
        /// MaxVisibleChatLine, that entry and each older one are hidden and have their timers reset
        /// and cancelled. For example, with a limit of 2 and 5 visible entries, the 3 oldest are
        /// hidden.
        /// </summary>
        private void UpdateEntryVisibility()
        {
            if (_history != null)
            {
                int visibleCount = 0;
                
                for (int i = _history.Count - 1; i >= 0; i--) // Loop backwards from the latest entries.
                {
                    var entry = _history[i];
                    
                    if (entry != null && entry.Visible)
                        visibleCount++;

                    if (visibleCount > MaxVisibleChatLine)
                    {
                        entry.Display(false);
                        entry.ResetTimer();
                        entry.CancelTimer();
                    }
                }
            }
        }
        
        /// <summary>
        /// Used on GameOver and when the menu is hidden. It ends input without sending, hides the
        /// view and input, and hides every entry without despawning it, so the history survives.
        /// </summary>
        private void ForceChatMenuClose()
        {
            if (_textRoutine != null && _textRoutine.IsRunning)
                _textRoutine.Stop();

            _processingInput = false;

            bool previouslyVisible = _view.Visible;
            
            _view.Display(false);
            _view.ShowInput(false);

            // The Chat menu signal fires only if hiding actually changed visibility, in the same
            // way Display uses the XOR.
            if (_view.Visible ^ previouslyVisible)
                _ingameMenusSignal.Fire(InGameMenuSignalType.Chat);

            for (int i = 0; i < _history.Count; i++)
            {
                var entry = _history[i];

                if (entry == null)
                    continue;

                entry.Display(false);
            }
        }

        /// <summary>
        /// Hides and despawns every history entry and empties the list; called on joining or
        /// leaving a room.
        /// </summary>
        private void ClearEntries()
        {
            if (_history != null && _history.Count > 0)
            {
                for (int i = 0; i < _history.Count; i++)
                {
                    _history[i].Display(false);
                    _pool.Despawn(_history[i]);
                }
                    
                _history.Clear();
            }
        }

        /// <summary>
        /// Returns true when the first non-whitespace character is '/'. For example, "  /give"
        /// gives true and "hi /x" gives false. An empty or all-whitespace string also gives true,
        /// but OnMessageReceived filters out empty messages first.
        /// </summary>
        private static bool IsCommandString(string input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '/')
                    return true;

                if (!char.IsWhiteSpace(input[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a join notice for player entities while _showJoins is set.
        /// </summary>
        private void OnEntitySpawned(INetworkedEntity entity)
        {
            if (entity is BasePlayerController && _showJoins)
            {
                var playerController = entity as BasePlayerController;

                if (_messageBuilder != null)
                {
                    _messageBuilder.Clear();
                    _messageBuilder.Append(SystemNotificationPrefix);
                    _messageBuilder.Append(playerController.Name);
                    _messageBuilder.Append(SpaceSeparator);

                    // Team is tested as flags with Alpha first, so an entity with both bits set is
                    // reported as joining Alpha.
                    if ((playerController.Team & GameTeam.Alpha) != 0)
                        _messageBuilder.Append(JoinAlphaMessage);
                    else if ((playerController.Team & GameTeam.Bravo) != 0)
                        _messageBuilder.Append(JoinBravoMessage);
                    else
                        _messageBuilder.Append(GenericJoinMessage);

                    AddEntry(_messageBuilder.ToString(), _playerStateColor, SystemNoticeTime);
                }
            }
        }

        private void OnEntityDespawned(INetworkedEntity entity)
        {
            // Leave notices are added whenever a player entity despawns, whatever the value of
            // _showJoins.
            if (entity is BasePlayerController)
            {
                var playerController = entity as BasePlayerController;

                if (_messageBuilder != null)
                {
                    _messageBuilder.Clear();
                    _messageBuilder.Append(SystemNotificationPrefix);
                    _messageBuilder.Append(playerController.Name);
                    _messageBuilder.Append(SpaceSeparator);
                    _messageBuilder.Append(LeftMessage);
                    AddEntry(_messageBuilder.ToString(), _playerStateColor, SystemNoticeTime);
                }
            }
        }

        /// <summary>
        /// Formats incoming chat as "name: message". Commands get the cheat colour and are treated
        /// as non-player lines, so they still show when player messages are disabled. Lines from
        /// the local player, matched by ownership or by user ID, are yellow; all other lines use
        /// the default colour.
        /// </summary>
        private void OnMessageReceived(BasePlayerController player, string name, string message, ushort userID)
        {
            if (!string.IsNullOrEmpty(message) && _messageBuilder != null)
            {
                Color finalColor;
                bool isCommand = IsCommandString(message);
                bool isPlayerMessage = !isCommand;

                if (isCommand)
                    finalColor = _cheatChatColor;
                else if ((player != null && player.IsOwner) || _playerCache.UserData.Profile.UserID == userID)
                {
                    finalColor = _localUserChatColor;
                    isPlayerMessage = true;
                }
                else
                    finalColor = _otherChatColors;

                // Non-command lines are dropped entirely while player messages are turned off;
                // nothing is added to the history.
                if (isPlayerMessage && !_showPlayerChatMessages)
                    return;
                
                _messageBuilder.Clear();
                _messageBuilder.Append(name);
                _messageBuilder.Append(ColonSeparator);
                _messageBuilder.Append(message);
                AddEntry(_messageBuilder.ToString(), finalColor, ChatDisplayTime);
            }
        }

        /// <summary>
        /// Hiding the view here also ends the wait loop in GetText, which then sends whatever was
        /// typed.
        /// </summary>
        private void OnViewCloseButtonPressed()
        {
            Display(false);

            MenuClosed?.Invoke();
        }

        private void OnJoinedRoom(DataReader.ReaderState arg1, DataReader arg2)
        {
            ClearEntries();
        }

        /// <summary>
        /// Besides clearing the history, this stops join notices until the gameplay scene is
        /// entered again.
        /// </summary>
        private void OnLeftRoom()
        {
            ClearEntries();
            _showJoins = false;
        }

        /// <summary>
        /// Resizes every entry the factory has created, not just those in the history, so the width
        /// is right when the pool hands them out later. Each entry is anchored to the left edge
        /// with width = initial width − HUD width, so an initial 600 with a 150-wide HUD gives 450.
        /// The view's layout is then rebuilt immediately.
        /// </summary>
        private void OnPowerUpHUDOccupiedSpaceChangedSignal(float newWidth)
        {
            List<ChatEntry> chatEntries = _pool.Objects;
            int length = chatEntries.Count;

            if (length == 0)
            {
                _logger.LogWarning($"{nameof(OnPowerUpHUDOccupiedSpaceChangedSignal)} called when no ChatEntries were created by the factory.");
                return;
            }
                
            for (int i = 0; i < length; i++)
            {
                RectTransform rectTransform = (RectTransform)chatEntries[i].Transform;
                rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, _chatEntryInitialWidth - newWidth);
            }

            _view.ForceRebuildLayoutImmediate();
        }

        private void OnGameStateChangedSignal(GameState gameState)
        {
            // GameOver disables opening the chat and force-closes any open input.
            if (gameState == GameState.GameOver)
            {
                _allowChat = false;
                ForceChatMenuClose();
            }
            
            // If we transitioned from gameover and state has changed to something else,
            // reset join messages. This occurs on new round transition.
            if (_previousGameState == GameState.GameOver && gameState != GameState.GameOver)
                _showJoins = false;
            
            // Stored so that the next call can detect the move away from GameOver.
            _previousGameState = gameState;
        }

        /// <summary>
        /// Entering the gameplay scene turns join notices on. Storing the scene changes
        /// MaxVisibleChatLine, so the limit is reapplied at once.
        /// </summary>
        private void OnSceneChanged(string oldScene, string newScene)
        {
            if (newScene == SceneNames.Gameplay)
                _showJoins = true;
            
            _currentScene = newScene;
            
            UpdateEntryVisibility();
        }
        
        private void OnNavToggled(bool visible)
        {
            if(_view != null)
              _view.ToggleVisibility(visible);
        }

        /// <summary>
        /// Hiding force-closes the chat; un-hiding only clears the flag and does not reopen
        /// anything.
        /// </summary>
        private void OnHideChatMenuSignal(bool hideMenu)
        {
            _hideChatMenu = hideMenu;
            
            if (_hideChatMenu)
                ForceChatMenuClose();
        }

        private void OnShowPlayerChatMessage(bool showPlayerChatMessages)
        {
            _showPlayerChatMessages = showPlayerChatMessages;
        }
    }
}
