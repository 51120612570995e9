/*
 * Drives the home screen's play panel, turning button presses into connection requests and turning
 * connection and game-state signals into button state and scene changes. Initialize must run after
 * injection, because it reads BuildSettings and UserSettingsData to decide which buttons get
 * listeners and which are hidden. It also subscribes to the room, game-state and connection
 * signals. While a game request is pending, the four join buttons are locked; a connection or
 * request failure unlocks them. A game-state change either loads the gameplay scene or returns to
 * the lobby. OnDestroy undoes the listeners and subscriptions, using the same flags Initialize
 * used.
 */
using NorviRio.Core;

using Neon.Core.Client;

using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;

using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Signals;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Signals;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Game.Home.Play
{
    public sealed class PlayView : SBMBehaviour, IPlayView, IInitialize, IDisplayable
    {
        #region Fields
        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private Button _playButton;
        [SerializeField] private Button _customGamesButton;
        [SerializeField] private Button _loopbackButton;
        [SerializeField] private Button _quickplayButton;

        /// <summary>
        /// Audio cue that every button handler plays before it acts.
        /// </summary>
        [SerializeField] private AudioEvent _playButtonPressed;
        #endregion

        #region Dependencies
        [Inject] private IClientAPIService APIService { get; set; }
        [Inject] private INeonService NeonService { get; set; }
        [Inject] private BuildSettings BuildSettings { get; set; }
        [Inject] private JoinedRoomSignal JoinedRoom { get; set; }
        [Inject] private GameplaySceneVisibleSignal GameplaySceneVisible { get; set; }
        [Inject] private ISceneLoader SceneLoader { get; set; }
        [Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }
        [Inject] private ConnectedToServerSignal ConnectedToServerSignal { get; set; }
        [Inject] private RequestingGameSignal RequestingGameSignal { get; set; }
        [Inject] private ConnectionFailedSignal ConnectionFailedSignal { get; set; }
        [Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }
        [Inject] private UserSettingsData UserSettingsData { get; set; }
        [Inject] private IAudioService AudioService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }

        [Inject] private TelemetryService TelemetryService { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised by OnPlaylistSelected with the Data of the PlaylistButton that was pressed.
        /// </summary>
        public event Source.Game.UI.UIElementHandler<Playlist> PlaylistSelected;
        #endregion

        #region Properties
        /// <summary>
        /// True only when a canvas group exists and its alpha is above zero. Display sets alpha to
        /// exactly 0 or 1, so this tracks the last Display call.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _canvasGroup != null && _canvasGroup.alpha > 0;
            }
        }
        #endregion

        /// <summary>
        /// Last state received from GameStateChangedSignal; only OnGameStateChanged writes it.
        /// </summary>
        private GameState _currentState;

        #region Public Methods
        /// <summary>
        /// A missing signal or service is logged and skipped rather than stopping the setup.
        /// BuildSettings and UserSettingsData are dereferenced without checks, so they must already
        /// be injected.
        /// </summary>
        public void Initialize()
        {
            if (JoinedRoom != null)
            { JoinedRoom.Register(OnJoinedRoom); }
            else
            { LogError("JoinedRoom signal not injected"); }

            if (GameplaySceneVisible == null)
            { LogError("Gameplay Scene Visible signal failed to be injected"); }

            if (GameStateChangedSignal != null)
            { GameStateChangedSignal.Event += OnGameStateChanged; }
            else
            { LogError("Game state changed signal not found!"); }


            if (APIService == null)
            { LogError("Api Service is null!!"); }

            if (_customGamesButton != null)
            {
                // The custom games button needs both the feature flag and online mode. For
                // example, with CustomGames on and OfflineMode true, the button is deactivated and
                // gets no listener.
                if(BuildSettings.FeatureSettings.CustomGames && !UserSettingsData.OfflineMode)
                    _customGamesButton.onClick.AddListener(OnCustomGamesButtonPressed);
                else
                    _customGamesButton.gameObject.SetActive(false);
            }
            else
            { LogError($"{nameof(PlayView)}: {nameof(_customGamesButton)} is null!"); }

            if (_loopbackButton != null)
            {
                if(BuildSettings.FeatureSettings.Loopback)
                    _loopbackButton.onClick.AddListener(OnLoopbackButtonPressed);
                else
                    _loopbackButton.gameObject.SetActive(false);
            }
            else
            { LogError($"{nameof(PlayView)}: {nameof(_loopbackButton)} is null!"); }

            // Quickplay is wired to OnStartMatchClicked only when the QuickPlay flag is set;
            // otherwise the button is deactivated.
            if (_quickplayButton != null)
            {
                if (BuildSettings.FeatureSettings.QuickPlay)
                    _quickplayButton.onClick.AddListener(OnStartMatchClicked);
                else
                    _quickplayButton.gameObject.SetActive(false);
            }
            else
            { LogError($"{nameof(PlayView)}: {nameof(_quickplayButton)} is null!"); }

            if (_playButton != null)
            {
                // In offline mode the main play button starts a loopback session instead of
                // matchmaking, so offline players never reach NeonService.ConnectViaMatchmaking.
                if(UserSettingsData.OfflineMode)
                    _playButton.onClick.AddListener(OnLoopbackButtonPressed);
                else
                    _playButton.onClick.AddListener(OnMatchmakingButtonPressed);
            }
            else
            { LogError($"{nameof(PlayView)}: {nameof(_playButton)} is null!"); }

            // These use null-conditional calls, so a missing signal is skipped silently, unlike
            // the logged checks above.
            ConnectedToServerSignal?.Register(OnConnectedToServer);
            RequestingGameSignal?.Register(OnRequestingGame);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The play button listener is removed by the same OfflineMode test used in Initialize,
            // so the right handler is removed only while that setting keeps its value.
            if (_playButton != null)
            {
                if (UserSettingsData.OfflineMode)
                    _playButton.onClick.RemoveListener(OnLoopbackButtonPressed);
                else
                    _playButton.onClick.RemoveListener(OnMatchmakingButtonPressed);
            }

            // Each removal is guarded by the same feature flag that gated AddListener in
            // Initialize.
            if (_customGamesButton != null && BuildSettings.FeatureSettings.CustomGames)
                _customGamesButton.onClick.RemoveListener(OnCustomGamesButtonPressed);

            if (_loopbackButton != null && BuildSettings.FeatureSettings.Loopback)
                _loopbackButton.onClick.RemoveListener(OnLoopbackButtonPressed);

            if (_quickplayButton != null && BuildSettings.FeatureSettings.QuickPlay)
                _quickplayButton.onClick.RemoveListener(OnStartMatchClicked);

            if (JoinedRoom != null)
                JoinedRoom.UnRegister(OnJoinedRoom);

            if (GameStateChangedSignal != null)
                GameStateChangedSignal.Event -= OnGameStateChanged;
            RequestingGameSignal?.UnRegister(OnRequestingGame);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

            // After these references are cleared, null-conditional calls such as
            // RequestActiveMenuSignal?.Fire and SceneLoader?.LoadScene do nothing.
            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
            NeonService = null;
            JoinedRoom = null;
            GameplaySceneVisible = null;
            SceneLoader = null;
            RequestActiveMenuSignal = null;
        }

        /// <summary>
        /// Locks or unlocks all four join buttons together. OnRequestingGame passes false, and both
        /// failure handlers pass true, so a second request can't start while one is pending.
        /// </summary>
        private void SetJoinButtonsInteractable(bool newIsInteractable)
        {
            _playButton.interactable        = newIsInteractable;
            _loopbackButton.interactable    = newIsInteractable;
            _quickplayButton.interactable   = newIsInteractable;
            _customGamesButton.interactable = newIsInteractable;
        }

        /// <summary>
        /// Hiding sets alpha to 0 and also turns off interaction and raycast blocking, so the
        /// invisible panel doesn't catch clicks meant for whatever is underneath.
        /// </summary>
        public void Display(bool show = true)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.interactable = show;
                _canvasGroup.blocksRaycasts = show;
                _canvasGroup.alpha = show ? 1f : 0f;
            }
        }

        /// <summary>
        /// Passing false keeps the local transform values relative to the new parent rather than
        /// preserving the world pose. Scale is then forced to one.
        /// </summary>
        public void SetParent(Transform parent)
        {
            if (_transform != null)
            {
                _transform.SetParent(parent, false);
                _transform.localScale = Vector3.one;
            }
        }

        public void AddPlaylist(PlaylistButton button)
        { }
        #endregion

        #region Private Methods
        private void OnRequestingGame()
        {
            SetJoinButtonsInteractable(false);
        }
        /// <summary>
        /// Every failure re-enables the buttons, whatever the status or message.
        /// </summary>
        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            SetJoinButtonsInteractable(true);
        }
        private void OnRequestingGameFailed()
        {
            SetJoinButtonsInteractable(true);
        }

        /// <summary>
        /// Only applies the given state to the reader; it does no other work with the room data.
        /// </summary>
        private void OnJoinedRoom(Neon.Core.IO.DataReader.ReaderState state, Neon.Core.IO.DataReader reader)
        {
            reader.SetState(state);
        }

        private void OnConnectedToServer()
        {
            _logger.Log("Connected to neon!");
        }

        /// <summary>
        /// Quickplay handler, which goes straight to a quick-match connection.
        /// </summary>
        private void OnStartMatchClicked()
        {
            AudioService.Play(_playButtonPressed);
            NeonService.QuickMatchConnect(3, null);
        }

        private void OnCustomGamesButtonPressed()
        {
            AudioService.Play(_playButtonPressed);
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.CustomGames);
        }

        private void OnMatchmakingButtonPressed()
        {
            AudioService.Play(_playButtonPressed);
            // The telemetry press is recorded before the connection attempt, so it counts presses
            // whether or not matchmaking succeeds.
            TelemetryService.PressPlay();

            // The matchmaking region comes from the cached player profile, so PlayerCache.UserData
            // must already be loaded.
            NeonService.ConnectViaMatchmaking(PlayerCache.UserData.Profile.Region);
        }

        private void OnLoopbackButtonPressed()
        {
            AudioService.Play(_playButtonPressed);
            NeonService.ConnectToLoopback();
        }

        private void OnPlaylistSelected(PressedButton element)
        {
            if (element is PlaylistButton)
            {
                PlaylistButton button = element as PlaylistButton;
                PlaylistSelected?.Invoke(button.Data);
            }
        }

        /// <summary>
        /// Every state other than GameOver requests an additive load of the gameplay scene, not
        /// only the first change. GameOver instead pushes the lobby screen.
        /// </summary>
        private void OnGameStateChanged(GameState gameState)
        {
            _currentState = gameState;
            if (_currentState != GameState.GameOver)
            {
                SceneLoader?.LoadScene(SceneNames.Gameplay, LoadSceneMode.Additive);
            }
            else
            {
                RequestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.Lobby, false);
            }
        }
        #endregion
    }
}
