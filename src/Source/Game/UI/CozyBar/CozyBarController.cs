/*
 * Drives two banner views: a status bar that tracks requesting a game, matchmaking search time,
 * map loading, the lobby countdown and custom-game readiness, and a notification bar for new inbox
 * messages. Initialize subscribes handlers to game signals, scene changes, both views' press
 * events and the remote cache's message-added event, and Dispose unsubscribes most of them. The
 * handlers share flags (_connecting, _inGameScene, _currentMenu, _isInOtherMenu, _hasBooted,
 * _coinFountainRunning) that decide which text, if any, the status bar may show. Inbox messages
 * queue in _messagesToNotify and are shown only when no full-screen menu or gameplay scene hides
 * the bar; after each show attempt they are marked notified and cleared. The notification bar
 * hides itself after three seconds, and each hide re-checks the queue, so messages that arrive
 * while it is visible are shown next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Neon.Core.Client;
using Source.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Objects;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.CustomGames;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using UnityEngine;

namespace Source.Game.UI.CozyBar
{
    /// <summary>
    /// Several handlers dereference the injected properties and both views without null checks, so
    /// those must be set before Initialize runs and any signal fires.
    /// </summary>
    public sealed class CozyBarController : IInitialize, IDisposable
    {
        private const string ConnectingTitle = "CONNECTING...";

        private const string SearchingTitle = "SEARCHING...";
        /// <summary>
        /// {0} is the whole-second elapsed search time, formatted by ToDisplayTime.
        /// </summary>
        private const string SearchingSubtitle = "TIME ELAPSED: {0}";

        private const string EnteringArenaTitle = "ENTERING ARENA...";
        /// <summary>
        /// {0} is the upper-cased game mode name and {1} the upper-cased map name, for example
        /// "DEATHMATCH IN DOCKS".
        /// </summary>
        private const string EnteringArenaSubtitle = "{0} IN {1}";

        private const string SkirmishTitle = "ARENA READY";
        /// <summary>
        /// {0} is the count of ready player facades and {1} is ClientService.MaxPlayers, for
        /// example "3/8".
        /// </summary>
        private const string SkirmishWaitingSubtitle = "WAITING FOR PLAYERS... {0}/{1}";
        private const string SkirmishStartingSubtitle = "MATCH STARTS IN {0}";

        private const string LobbyTitle = "READYING ARENA...";
        private const string LobbySubtitle = "NEXT MATCH STARTS IN {0}";

        private const string TapToViewMinibar = "TAP TO VIEW";

        /// <summary>
        /// {0} is the game mode name taken from the invite's presence.
        /// </summary>
        private const string MatchInviteMinibar = "TAP TO JOIN {0}";

        private const string SkirmishOwnerMinibar = "TAP TO START MATCH";
        private const string SkirmishUnreadyMinibar = "TAP TO READY UP";
        private const string SkirmishReadyMinibar = "TAP TO UNREADY";

        private const string WelcomeTitle = "WELCOME BACK";

        /// <summary>
        /// Used only when more than one message is queued; {0} is the queue length.
        /// </summary>
        private const string NewMessagesSubtitle = "YOU HAVE {0} NEW MESSAGES";
        private const string MatchInviteSubtitle = "INVITED YOU TO A MATCH";
        private const string FriendRequestSubtitle = "SENT YOU A FRIEND REQUEST";
        private const string ClanInviteSubtitle = "SENT YOU A CLAN INVITE";
        private const string MemberRequestSubtitle = "ASKED TO JOIN YOUR CLAN";

        /// <summary>
        /// One WaitForSeconds is built from this in the constructor and reused by every auto-close
        /// run.
        /// </summary>
        private const float AutoCloseDuration = 3f;

        private bool _isReadyToStart;

        /// <summary>
        /// Last state received from GameStateChangedSignal; readiness and skirmish-countdown text
        /// only appear in Skirmish.
        /// </summary>
        private GameState _currentGameState;
        /// <summary>
        /// Last screen requested through RequestActiveMenuSignal; InFullScreenMenu checks it
        /// against the screens that cover the bars.
        /// </summary>
        private ScreenId _currentMenu;

        /// <summary>
        /// Set by OnArenaLoaded and recomputed on every scene change; while true, notifications are
        /// held back and the timer shows skirmish text instead of lobby text.
        /// </summary>
        private bool _inGameScene;
        /// <summary>
        /// True from a game request until the gameplay scene, the lobby screen or any failure;
        /// while set, timer ticks leave the status bar alone so connecting or entering-arena text
        /// is not overwritten.
        /// </summary>
        private bool _connecting;

        /// <summary>
        /// Handle of the search-time coroutine; StopMatchmakingStatusUpdate stops it and sets it
        /// back to null.
        /// </summary>
        private SBMCoroutine _matchmakingCoroutine;

        /// <summary>
        /// Mode and map ids can arrive through separate signals in either order; zero means not yet
        /// known, and Connect resets both.
        /// </summary>
        private int _gameModeID;
        private int _mapID;
        /// <summary>
        /// Makes the entering-arena text appear once per connection attempt; cleared by Connect and
        /// Disconnect.
        /// </summary>
        private bool _hasProcessedMapLoading;

        private bool _isInOtherMenu;
        private bool _coinFountainRunning;

        private WaitForSeconds _autoCloseWait;
        private SBMCoroutine _notificationBarShowCoroutine;

        /// <summary>
        /// Messages waiting for the notification bar; each attempt that passes the visibility
        /// checks marks every entry notified and clears the list.
        /// </summary>
        private List<InboxData> _messagesToNotify;
        /// <summary>
        /// Message on the notification bar, or null for the multi-message summary; decides what a
        /// press does.
        /// </summary>
        private InboxData _currentNotificationBarMessage;

        /// <summary>
        /// Blocks repeated presses on the same shown notification until the next
        /// ShowNotificationBar resets it.
        /// </summary>
        private bool _isNotificationBarPressed;
        /// <summary>
        /// True only while the menus scene is current; while false, InFullScreenMenu reports true
        /// and no notifications are shown.
        /// </summary>
        private bool _hasBooted;

        [Inject] private ISBMLog Logger { get; set; }
        [Inject] private CozyBarPressedSignal CozyBarPressedSignal { get; set; }

        [Inject] private UserSettingsData UserSettingsData { get; set; }
        [Inject] private IZalbenexClientService ClientService { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private ICoroutine Coroutine { get; set; }
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private IBadgeAtlas BadgeAtlas { get; set; }
        [Inject] private NavSelectedSignal NavSelectedSignal { get; set; }
        [Inject] private INeonService NeonService { get; set; }

        [Inject] private ConnectingToGameSignal ConnectingToGameSignal { get; set; }
        [Inject] private ConnectingToGameFailedSignal ConnectingToGameFailedSignal { get; set; }
        [Inject] private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
        [Inject] private ArenaLoadedSignal ArenaLoaded { get; set; }
        [Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private GameTimerChangedSignal GameTimerChangedSignal { get; set; }
        [Inject] private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }
        [Inject] private ISceneLoader SceneLoader { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private PlayerReadinessesChangedSignal PlayerReadinessesChangedSignal { get; set; }
        [Inject] private JoinCustomGameFailedSignal JoinCustomGameFailedSignal { get; set; }
        [Inject] private DisconnectedSignal DisconnectedSignal { get; set; }
        [Inject] private MatchmakingJoinedSignal MatchmakingJoinedSignal { get; set; }
        [Inject] private GameModeChangedSignal GameModeChangedSignal { get; set; }
        [Inject] private MapChangedSignal MapChangedSignal { get; set; }
        [Inject] private OtherMenuOpenedSignal OtherMenuOpenedSignal { get; set; }
        [Inject] private OtherMenuClosedSignal OtherMenuClosedSignal { get; set; }
        [Inject] private CoinFountainStartedSignal CoinFountainStartedSignal { get; set; }
        [Inject] private CoinFountainEndedSignal CoinFountainEndedSignal { get; set; }
        [Inject] private RequestingGameSignal RequestingGameSignal { get; set; }
        [Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }
        [Inject] private PostJoinRoomSignal PostJoinRoomSignal { get; set; }
        [Inject] private ApplicationReloadSignal ApplicationReloadSignal { get; set; }
        [Inject] private SendChatWindowToggledSignal SendChatWindowToggledSignal { get; set; }

        /// <summary>
        /// Initialize and Dispose tolerate a null view, but the display methods call both views
        /// directly.
        /// </summary>
        public CozyBarController(CozyBarView cozyBar, CozyBarView notificationBar)
        {
            this._messagesToNotify = new List<InboxData>();
            this._autoCloseWait = new WaitForSeconds(AutoCloseDuration);

            this.CozyBar = cozyBar;
            this.NotificationBar = notificationBar;
        }

        private CozyBarView CozyBar { get; set; }
        private CozyBarView NotificationBar { get; set; }

        /// <summary>
        /// Every signal subscription is null-conditional, so an unbound signal is skipped rather
        /// than throwing.
        /// </summary>
        public void Initialize()
        {
            ConnectingToGameSignal?.Register(OnConnectingToGame);
            ConnectingToGameFailedSignal?.Register(OnConnectingToGameFailed);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            ArenaLoaded?.Register(OnArenaLoaded);
            GameStateChangedSignal?.Register(OnGameStateChanged);
            GameTimerChangedSignal?.Register(OnGameTimerChanged);
            RequestActiveMenuSignal?.Register(OnMenuChanged);
            PlayerReadinessesChangedSignal?.Register(UpdateCozyBarReadinesses);
            JoinCustomGameFailedSignal?.Register(OnJoinCustomGameFailed);
            DisconnectedSignal?.Register(OnDisconnected);
            MatchmakingJoinedSignal?.Register(OnJoinedMatchmaking);
            GameModeChangedSignal?.Register(OnGameModeChanged);
            MapChangedSignal?.Register(OnMapChanged);
            OtherMenuOpenedSignal?.Register(OnOtherMenuOpened);
            OtherMenuClosedSignal?.Register(OnOtherMenuClosed);
            CoinFountainStartedSignal?.Register(OnCoinFountainStarted);
            CoinFountainEndedSignal?.Register(OnCoinFountainEnded);
            RequestingGameSignal?.Register(OnRequestingGame);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
            PostJoinRoomSignal?.Register(OnPostJoinRoom);
            ApplicationReloadSignal?.Register(OnApplicationReloaded);
            SendChatWindowToggledSignal?.Register(OnSendChatWindow);

            if (SceneLoader != null)
            {
                SceneLoader.SceneChanged += OnSceneChanged;
            }

            if (CozyBar != null)
            {
                CozyBar.SetUserSettings(UserSettingsData);
                CozyBar.CozyBarPressed += OnCozyBarPressed;
            }

            if (NotificationBar != null)
            {
                NotificationBar.SetUserSettings(UserSettingsData);
                NotificationBar.CozyBarPressed += OnNotificationBarPressed;
            }

            if (RemoteCache != null)
            {
                RemoteCache.InboxMessageAdded += OnMessageAdded;
            }
        }

        /// <summary>
        /// Stops the search coroutine first so it no longer writes to the status bar, then removes
        /// the handlers added in Initialize.
        /// </summary>
        public void Dispose()
        {
            StopMatchmakingStatusUpdate();

            ConnectingToGameSignal?.UnRegister(OnConnectingToGame);
            ConnectingToGameFailedSignal?.UnRegister(OnConnectingToGameFailed);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            ArenaLoaded?.UnRegister(OnArenaLoaded);
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            GameTimerChangedSignal?.UnRegister(OnGameTimerChanged);
            RequestActiveMenuSignal?.UnRegister(OnMenuChanged);
            PlayerReadinessesChangedSignal?.UnRegister(UpdateCozyBarReadinesses);
            JoinCustomGameFailedSignal?.UnRegister(OnJoinCustomGameFailed);
            DisconnectedSignal?.UnRegister(OnDisconnected);
            MatchmakingJoinedSignal?.UnRegister(OnJoinedMatchmaking);
            GameModeChangedSignal?.UnRegister(OnGameModeChanged);
            MapChangedSignal?.UnRegister(OnMapChanged);
            OtherMenuOpenedSignal?.UnRegister(OnOtherMenuOpened);
            OtherMenuClosedSignal?.UnRegister(OnOtherMenuClosed);
            CoinFountainStartedSignal?.UnRegister(OnCoinFountainStarted);
            CoinFountainEndedSignal?.UnRegister(OnCoinFountainEnded);
            RequestingGameSignal?.UnRegister(OnRequestingGame);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);
            PostJoinRoomSignal?.UnRegister(OnPostJoinRoom);
            ApplicationReloadSignal?.UnRegister(OnApplicationReloaded);
            SendChatWindowToggledSignal?.UnRegister(OnSendChatWindow);

            if (SceneLoader != null)
            {
                SceneLoader.SceneChanged -= OnSceneChanged;
            }

            if (CozyBar != null)
            {
                CozyBar.CozyBarPressed -= OnCozyBarPressed;
            }

            if (NotificationBar != null)
            {
                NotificationBar.CozyBarPressed -= OnNotificationBarPressed;
            }
        }

        /// <summary>
        /// Shows custom-game readiness only in Skirmish; the pattern returns when a game instance
        /// exists and is not custom, while a null instance falls through. Example: 3 of 8 facades
        /// ready gives "WAITING FOR PLAYERS... 3/8".
        /// </summary>
        private void UpdateCozyBarReadinesses()
        {
            if (ClientService.GameInstance is { IsCustom: false } ||
                _currentGameState != GameState.Skirmish)
            {
                return;
            }

            var numReadyPlayers = 0;

            var playerFacades = ClientService.PlayerFacades;
            var numPlayerFacades = playerFacades.Count;

            // Counts every facade in ClientService.PlayerFacades whose IsReady is set, the local
            // player included if it is among them.
            for (var i = 0; i < numPlayerFacades; i++)
            {
                if (playerFacades[i].IsReady)
                {
                    numReadyPlayers++;
                }
            }

            var localPlayer = ClientService.LocalPlayer;
            var localPlayerIsNull = localPlayer is null;
            var localPlayerIsReady = !localPlayerIsNull && localPlayer.IsReady;
            // False when there is no game instance; otherwise compares the cached profile's user
            // id with the custom game's host id.
            var isHost = ClientService.GameInstance != null &&
                         PlayerCache.UserData.Profile.UserID == ClientService.GameInstance.CustomGameHostUserID;

            var subtext = string.Format(SkirmishWaitingSubtitle, numReadyPlayers, ClientService.MaxPlayers);

            // The host always gets the start prompt whatever its own readiness; a non-host with no
            // local player gets no minibar text, and otherwise the prompt toggles with the local
            // player's readiness.
            var text = isHost
                ? SkirmishOwnerMinibar
                : localPlayerIsNull
                    ? null
                    : localPlayerIsReady
                        ? SkirmishReadyMinibar
                        : SkirmishUnreadyMinibar;

            CozyBar.Show(SkirmishTitle, subtext, text);
        }

        /// <summary>
        /// Runs every frame until stopped and redraws only when the whole-second count changes.
        /// Ceil rounds up, so 0.2 s elapsed shows 1 and 1.0 s still shows 1; on the first frame the
        /// elapsed value is usually 0, equal to lastTimeElapsed, so nothing is drawn until time
        /// advances.
        /// </summary>
        private IEnumerator UpdateMatchmakingStatus()
        {
            var matchmakerStartTime = Time.time;
            var lastTimeElapsed = 0;

            while (true)
            {
                var timeElapsed = (int)Mathf.Ceil(Time.time - matchmakerStartTime);

                if (lastTimeElapsed != timeElapsed)
                {
                    lastTimeElapsed = timeElapsed;

                    var subtitle = string.Format(SearchingSubtitle, timeElapsed.ToDisplayTime());
                    CozyBar.Show(SearchingTitle, subtitle);
                }

                // Resumes on the next frame, so the loop costs one check per frame.
                yield return null;
            }
        }

        /// <summary>
        /// Accepts a null or finished handle and always clears the field, so callers can invoke it
        /// without checking state first.
        /// </summary>
        private void StopMatchmakingStatusUpdate()
        {
            if (_matchmakingCoroutine != null && _matchmakingCoroutine.IsRunning)
            {
                _matchmakingCoroutine.Stop();
            }

            _matchmakingCoroutine = null;
        }

        /// <summary>
        /// Checks the _mapID and _gameModeID fields, which every caller passes in, and waits until
        /// both are nonzero. Example: OnGameModeChanged(5) with map 0 returns; a later
        /// OnMapChanged(12) shows the text and sets the processed flag.
        /// </summary>
        private void SetMapLoadingStatus(int gameModeID, int mapID)
        {
            if (_hasProcessedMapLoading || _mapID == 0 || _gameModeID == 0)
            {
                return;
            }
            else
            {
                _hasProcessedMapLoading = true;
            }

            // The entering-arena text replaces the search timer, so the timer is stopped or it
            // would overwrite this text on its next second.
            if (_connecting)
            {
                StopMatchmakingStatusUpdate();
            }

            _connecting = true;

            var gameMode = DataService.GetGameMode(gameModeID);
            var map = DataService.GetMap(mapID);

            if (gameMode != null && map != null)
            {
                var subtitle = string.Format(EnteringArenaSubtitle, gameMode.Name.ToUpper(), map.Name.ToUpper());
                CozyBar.Show(EnteringArenaTitle, subtitle);
            }
            else
            {
                // The processed flag is already set, so an unknown mode or map is not retried
                // until the next Connect; the bar keeps its previous text.
                Logger.LogError("Unknown mode or map:" + gameMode + " " + map);
            }
        }

        /// <summary>
        /// True before the menus scene is reached, while another menu is open, or on the bounty
        /// box, blueprint and end-round reward screens.
        /// </summary>
        private bool InFullScreenMenu()
        {
            // because it covers it, cannot be seen
            return !_hasBooted || _isInOtherMenu || _currentMenu == ScreenId.BountyBoxOpen ||
                   _currentMenu == ScreenId.BlueprintComplete || _currentMenu == ScreenId.EndRoundRewards;
        }

        /// <summary>
        /// Clears the ids and the processed flag so the next mode and map pair produces
        /// entering-arena text again.
        /// </summary>
        private void Connect()
        {
            _hasProcessedMapLoading = false;
            _connecting = true;
            _gameModeID = 0;
            _mapID = 0;

            CozyBar.Show(ConnectingTitle, string.Empty);
        }

        /// <summary>
        /// Shared by every failure and disconnect handler: ends the connecting phase, stops the
        /// search timer and hides the status bar.
        /// </summary>
        private void Disconnect()
        {
            _connecting = false;
            _hasProcessedMapLoading = false;
            StopMatchmakingStatusUpdate();
            CozyBar.Hide();
        }

        /// <summary>
        /// Returns with the queue intact when in gameplay, behind a full-screen menu, or while the
        /// notification bar is already visible; the queue is retried on Home or Lobby screens,
        /// other-menu close, bar hide and each new message.
        /// </summary>
        private void ShowPendingNotifications()
        {
            if (_inGameScene || InFullScreenMenu() || NotificationBar.Visible)
            {
                return;
            }

            // Several messages collapse into one summary with a null message, so a press on it
            // opens the inbox rather than a specific action.
            if (_messagesToNotify.Count > 1)
            {
                var subtitle = string.Format(NewMessagesSubtitle, _messagesToNotify.Count);
                ShowNotificationBar(null, WelcomeTitle, subtitle, TapToViewMinibar);
            }
            else if (_messagesToNotify.Count == 1)
            {
                var message = _messagesToNotify[0];

                Sprite badge = null;

                if (message.Profile != null)
                {
                    // The badge stays null when the message has no profile.
                    badge = BadgeAtlas.GetSprite(message.Profile.BadgeID);
                }

                // Types not listed here show nothing, but they are still marked notified and
                // dropped below.
                switch (message.Type)
                {
                    case "friend-request-received":
                        ShowNotificationBar(message, message.Profile.Alias, FriendRequestSubtitle, TapToViewMinibar,
                            badge);
                        break;

                    case "clan-invite-received":
                        ShowNotificationBar(message, message.Profile.Alias, ClanInviteSubtitle, TapToViewMinibar,
                            badge);
                        break;

                    case "member-request-received":
                        ShowNotificationBar(message, message.Profile.Alias, MemberRequestSubtitle, TapToViewMinibar,
                            badge);
                        break;

                    case "game-invite-received":
                        // An invite is shown only when its presence and game mode can be resolved;
                        // otherwise an error is logged and the invite is dropped with the rest of
                        // the queue.
                        if (message.Presence != null)
                        {
                            var gameMode = DataService.GetGameMode(message.Presence.GameModeID);

                            if (gameMode != null)
                            {
                                var minibar = string.Format(MatchInviteMinibar, gameMode.Name);
                                ShowNotificationBar(message, message.Profile.Alias, MatchInviteSubtitle, minibar,
                                    badge);
                            }
                            else
                            {
                                Logger.LogError("Invalid game mode: " + message.Presence.GameModeID);
                            }
                        }
                        else
                        {
                            Logger.LogError("Game invite received with no user presence: " + message.ID);
                        }

                        break;
                }
            }

            // Marks every queued message, including those folded into the summary, so
            // OnMessageAdded will not queue them again.
            for (var i = 0; i < _messagesToNotify.Count; i++)
            {
                RemoteCache.MarkAsNotified(_messagesToNotify[i].ID);
            }

            _messagesToNotify.Clear();
        }

        /// <summary>
        /// Resets the press guard, records the message for the press handler and restarts the
        /// auto-close timer, so each new show stays up for the full three seconds.
        /// </summary>
        private void ShowNotificationBar(InboxData message, string title, string subtitle, string minibar = null,
            Sprite sprite = null)
        {
            _isNotificationBarPressed = false;

            _currentNotificationBarMessage = message;
            NotificationBar.Show(sprite, title, subtitle, minibar);

            if (_notificationBarShowCoroutine != null && _notificationBarShowCoroutine.IsRunning)
            {
                _notificationBarShowCoroutine.Stop();
            }

            _notificationBarShowCoroutine = Coroutine.SBMStartCoroutine(NotificationBarAutoClose());
        }

        /// <summary>
        /// Waits the shared three-second delay, then hides; the hide re-checks the queue and may
        /// show the next message.
        /// </summary>
        private IEnumerator NotificationBarAutoClose()
        {
            yield return _autoCloseWait;
            HideNotificationBar();
        }

        /// <summary>
        /// Stops the timer before hiding because HideNotificationBar may show a queued message and
        /// start a new timer; a leftover old timer would otherwise hide that new message early.
        /// </summary>
        private void CancelNotificationBar()
        {
            if (_notificationBarShowCoroutine != null && _notificationBarShowCoroutine.IsRunning)
            {
                _notificationBarShowCoroutine.Stop();
            }

            HideNotificationBar();
        }

        /// <summary>
        /// Clears the current message before the queue check so a queued message can take over the
        /// bar.
        /// </summary>
        private void HideNotificationBar()
        {
            NotificationBar.Hide();
            _currentNotificationBarMessage = null;

            ShowPendingNotifications();
        }

        /// <summary>
        /// Failure and disconnect signals all route to Disconnect so the status bar never stays on
        /// connecting or searching text.
        /// </summary>
        private void OnConnectingToGameFailed()
        {
            Disconnect();
        }

        private void OnConnectionFailed(ConnectionStatus status, string message)
        {
            Disconnect();
        }

        private void OnJoinCustomGameFailed()
        {
            Disconnect();
        }

        private void OnDisconnected(ConnectionStatus status, string message)
        {
            Disconnect();
        }

        private void OnRequestingGameFailed()
        {
            Disconnect();
        }

        /// <summary>
        /// A game request starts the connecting phase and shows the connecting text.
        /// </summary>
        private void OnRequestingGame()
        {
            Connect();
        }

        /// <summary>
        /// Keeps the handle so map loading, the lobby screen, disconnects, reloads and Dispose can
        /// stop the timer.
        /// </summary>
        private void OnJoinedMatchmaking()
        {
            _matchmakingCoroutine = Coroutine.SBMStartCoroutine(UpdateMatchmakingStatus());
        }

        /// <summary>
        /// Stores the id and retries, since the mode id may already be known.
        /// </summary>
        private void OnMapChanged(int mapID)
        {
            _mapID = mapID;
            SetMapLoadingStatus(_gameModeID, _mapID);
        }

        /// <summary>
        /// Stores the id and retries, since the map id may already be known.
        /// </summary>
        private void OnGameModeChanged(int gameModeID)
        {
            _gameModeID = gameModeID;
            SetMapLoadingStatus(_gameModeID, _mapID);
        }

        /// <summary>
        /// Supplies both ids at once, so the entering-arena text can appear in one step.
        /// </summary>
        private void OnConnectingToGame(int gameModeID, int mapID)
        {
            _gameModeID = gameModeID;
            _mapID = mapID;
            SetMapLoadingStatus(_gameModeID, _mapID);
        }

        /// <summary>
        /// Ignored while connecting. Outside gameplay it shows the lobby countdown unless a coin
        /// fountain runs or a full-screen menu covers the bar. In a non-custom gameplay game it
        /// shows the skirmish countdown in Skirmish and hides otherwise. Example: 75.6 truncates to
        /// 75 and is passed to ToDisplayTime.
        /// </summary>
        private void OnGameTimerChanged(double time)
        {
            if (_connecting)
            {
                return;
            }

            if (_inGameScene == false)
            {
                // True for the last ten whole seconds (10.9 truncates to 10), letting the
                // countdown appear even over full-screen menus.
                var showDuringGame = (int)time <= 10;

                if (_coinFountainRunning)
                {
                    if (CozyBar != null && CozyBar.Visible)
                    {
                        CozyBar.Hide();
                    }
                }
                else if (InFullScreenMenu() == false || showDuringGame)
                {
                    // Below one second only the title is shown, without a countdown subtitle.
                    if (time < 1)
                    {
                        CozyBar.Show(LobbyTitle, string.Empty);
                    }
                    else
                    {
                        var subtitle = string.Format(LobbySubtitle, ((int)time).ToDisplayTime());
                        CozyBar.Show(LobbyTitle, subtitle);
                    }
                }
                else if (CozyBar != null && CozyBar.Visible)
                {
                    CozyBar.Hide();
                }
            }
            else if (_inGameScene && ClientService.GameInstance.IsCustom == false)
            {
                if (_currentGameState == GameState.Skirmish)
                {
                    if (time < 1)
                    {
                        CozyBar.Show(SkirmishTitle, string.Empty);
                    }
                    else
                    {
                        var subtitle = string.Format(SkirmishStartingSubtitle, ((int)time).ToDisplayTime());
                        CozyBar.Show(SkirmishTitle, subtitle);
                    }
                }
                else if (CozyBar != null && CozyBar.Visible)
                {
                    CozyBar.Hide();
                }
            }
        }

        /// <summary>
        /// Can set the flag before the scene change arrives; OnSceneChanged then recomputes it from
        /// the new scene name.
        /// </summary>
        private void OnArenaLoaded()
        {
            _inGameScene = true;
        }

        /// <summary>
        /// Both flags are recomputed from the new scene name, so any other scene clears both.
        /// Entering gameplay ends the connecting phase, and custom games get readiness text at once
        /// if already in Skirmish.
        /// </summary>
        private void OnSceneChanged(string oldScene, string newScene)
        {
            _inGameScene = newScene == SceneNames.Gameplay;
            _hasBooted = newScene == SceneNames.Menus;

            if (_inGameScene)
            {
                if (ClientService != null && ClientService.GameInstance != null && ClientService.GameInstance.IsCustom)
                {
                    UpdateCozyBarReadinesses();
                }

                _connecting = false;
            }
        }

        /// <summary>
        /// In a custom game the readiness bar is hidden once the match moves to Starting.
        /// </summary>
        private void OnGameStateChanged(GameState gameState)
        {
            _currentGameState = gameState;

            if (ClientService.GameInstance.IsCustom && _currentGameState == GameState.Starting)
            {
                CozyBar.Hide();
            }
        }

        /// <summary>
        /// The lobby screen ends any search or connect phase; reaching Home or Lobby flushes queued
        /// notifications.
        /// </summary>
        private void OnMenuChanged(ScreenTransitionType transition, ScreenId screenID, bool animate, object menuContext)
        {
            _currentMenu = screenID;

            if (screenID == ScreenId.Lobby)
            {
                StopMatchmakingStatusUpdate();
                _connecting = false;
            }

            if (screenID == ScreenId.Home || screenID == ScreenId.Lobby)
            {
                ShowPendingNotifications();
            }
        }

        private void OnOtherMenuOpened(Type menu)
        {
            _isInOtherMenu = true;
        }

        /// <summary>
        /// Closing another menu may uncover the bar, so queued notifications get another chance.
        /// </summary>
        private void OnOtherMenuClosed(Type menu)
        {
            _isInOtherMenu = false;
            ShowPendingNotifications();
        }

        /// <summary>
        /// While the fountain runs, lobby timer ticks hide the status bar instead of showing the
        /// countdown.
        /// </summary>
        private void OnCoinFountainStarted()
        {
            _coinFountainRunning = true;
        }

        private void OnCoinFountainEnded()
        {
            _coinFountainRunning = false;
        }

        /// <summary>
        /// The status bar's own reaction to a press is left to listeners of CozyBarPressedSignal.
        /// </summary>
        private void OnCozyBarPressed()
        {
            CozyBarPressedSignal?.Fire();
        }

        /// <summary>
        /// Copies the message before cancelling because HideNotificationBar clears the field and
        /// may already show the next message. A null message opens the inbox; otherwise the message
        /// is marked seen and the action depends on its type.
        /// </summary>
        private void OnNotificationBarPressed()
        {
            if (_isNotificationBarPressed)
            {
                return;
            }

            _isNotificationBarPressed = true;

            var currentNotificationBarMessage = _currentNotificationBarMessage;
            CancelNotificationBar();

            if (currentNotificationBarMessage == null)
            {
                NavSelectedSignal?.Fire(OmniNav.Inbox);
            }
            else
            {
                switch (currentNotificationBarMessage.Type)
                {
                    case "friend-request-received":
                        RemoteCache.MarkAsSeen(currentNotificationBarMessage.ID);
                        // Opens the sender's profile, passing the sender's user id as the menu
                        // context.
                        RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Profile, true, 
                            currentNotificationBarMessage.Profile.UserID);
                        break;

                    case "clan-invite-received":
                        RemoteCache.MarkAsSeen(currentNotificationBarMessage.ID);
                        NavSelectedSignal?.Fire(OmniNav.Inbox);
                        break;

                    case "member-request-received":
                        RemoteCache.MarkAsSeen(currentNotificationBarMessage.ID);
                        NavSelectedSignal?.Fire(OmniNav.Inbox);
                        break;

                    case "game-invite-received":
                        RemoteCache.MarkAsSeen(currentNotificationBarMessage.ID);
                        // Joins the room named in the invite's presence.
                        NeonService?.ConnectWithRoomID(currentNotificationBarMessage.Presence.RoomID, null);
                        break;

                    default:
                        Logger.LogError("Unsupported notification bar message: " + currentNotificationBarMessage.Type);
                        break;
                }
            }
        }

        /// <summary>
        /// After joining a room, marks read every game invite whose presence names that room, so
        /// invites to the game just joined are consumed.
        /// </summary>
        private void OnPostJoinRoom()
        {
            if (ClientService != null)
            {
                var inboxMessages = RemoteCache.GetInbox();
                var numMessages = inboxMessages.Count;

                for (var i = 0; i < numMessages; i++)
                {
                    var message = inboxMessages[i];

                    if (message.Type == "game-invite-received" &&
                        message.Presence.RoomID == ClientService.RoomID)
                    {
                        RemoteCache.MarkAsRead(message);
                    }
                }
            }
        }

        /// <summary>
        /// Skips ids already marked notified so a repeated addition does not queue the same message
        /// twice, then tries to show at once.
        /// </summary>
        private void OnMessageAdded(InboxData data)
        {
            if (RemoteCache.HasBeenNotified(data.ID) == false)
            {
                _messagesToNotify.Add(data);
                ShowPendingNotifications();
            }
        }

        /// <summary>
        /// Only a reload to the boot location stops the search timer and hides both bars.
        /// </summary>
        private void OnApplicationReloaded(SceneLocation sceneLocation)
        {
            if (sceneLocation == SceneLocation.Boot)
            {
                StopMatchmakingStatusUpdate();
                CozyBar.Hide();
                NotificationBar.Hide();
            }
        }
        
        /// <summary>
        /// While the chat window is open both bars stop taking input; closing it restores input.
        /// </summary>
        private void OnSendChatWindow(bool show)
        {
            CozyBar.SetInteractable(!show);
            NotificationBar.SetInteractable(!show);
        }
    }
}
