/*
 * Tracks which gameplay screen the local player should see and announces each change through the
 * state-change signal. The constructor subscribes handlers to player, game-state, join, spectate,
 * loadout and immersion events. Each handler that changes the screen maps its event onto a target
 * state and passes it through ChangeUIState, which applies the immersion filter and keeps
 * RoundOver once reached. LateInitialize picks the opening state and runs again whenever the
 * post-join-room signal fires. Tick counts time after the round ends, then asks the scene loader
 * for the rewards screen or the lobby, and Dispose unsubscribes the handlers and clears the
 * references.
 */
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.WebServices;
using Source.Game.Data;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using UnityEngine;


namespace Source.Game.UI.Gameplay
{
    public sealed class GameplayUIStateService : ILateInitialize, ITickable, System.IDisposable
    {
        /// <summary>
        /// Seconds Tick waits after RoundOver is entered before requesting the next menu scene; at
        /// 60 frames per second that is roughly 420 ticks.
        /// </summary>
        private const float TimeTilLobby = 7f;

        /// <summary>
        /// Starts as None so that the first request for any other state passes the same-state check
        /// in ChangeUIState and fires.
        /// </summary>
        private GameplayUIState _state = GameplayUIState.None;
        private ISBMLog _logger = null;

        private IZalbenexClientService _zalbenexClientService;
        private GameplayUIStateChangeSignal _stateChangedSignal = null;
        private LocalPawnCreatedSignal _localPlayerCreatedSignal = null;
        private PawnFacade _localPlayer = null;
        private GameStateChangedSignal _gameStateChangedSignal = null;
        private JoinRequestDeniedSignal _joinGameDeniedSignal = null;
        private SpectateRequestGrantedSignal _spectateRequestGrantedSignal = null;
        private SpectateRequestDeniedSignal _spectateRequestDeniedSignal = null;
        private UpdateWeaponImageSignal _updateWeaponImageSignal = null;
        private IVisualDataService _visualDataService = null;
        private LoadoutConfirmedSignal _loadoutConfirmedSignal = null;
        private SetPerkIconSignal _setPerkIconSignal = null;
        private GameplayShowLoadoutSignal _showLoadoutSignal = null;
        private UpdatePerkDataSignal _perkDataSignal = null;
        private IDataService _dataService;
        /// <summary>
        /// Seconds elapsed since GameOver; it is reset in OnGameStateChanged and only advanced by
        /// Tick while the state is RoundOver.
        /// </summary>
        private float _timer = 0f;
        private ISceneLoader _sceneLoader = null;
        private ZalbenexClientLoadouts _clientLoadouts;
        private ICoroutine _coroutineService = null;
        private PerkVisualData _perkVisual;
        private BuildSettings _buildSettings;
        private RoundEndStats _roundEndStats = null;
        private ShowImmersionModeSignal _showImmersionModeSignal = null;
        /// <summary>
        /// Set by the immersion signal; while true, ChangeUIState turns any state outside its
        /// allowed set into None.
        /// </summary>
        private bool _immersionMode = false;
        private PostJoinRoomSignal _postJoinRoomSignal = null;

        /// <summary>
        /// Stores the injected services and signals and registers the handlers; a null dependency
        /// is only logged, so construction still completes and registration is skipped for that
        /// signal.
        /// </summary>
        public GameplayUIStateService(ISBMLog logger,
            GameplayUIStateChangeSignal gameplayUIStateChangeSignal,
            LocalPawnCreatedSignal localPlayerCreatedSignal,
            GameStateChangedSignal gameStateChangedSignal,
            JoinRequestDeniedSignal joinRequestDenied,
            SpectateRequestDeniedSignal spectateRequestDenied,
            SpectateRequestGrantedSignal spectateRequestGranted,
            UpdateWeaponImageSignal updateWeaponImageSignal,
            IVisualDataService visualDataService,
            LoadoutConfirmedSignal loadoutConfirmedSignal,
            SetPerkIconSignal setPerkIconSignal,
            GameplayShowLoadoutSignal showLoadoutSignal,
            UpdatePerkDataSignal updatePerkDataSignal,
            IDataService dataService,
            ISceneLoader sceneLoader,
            IZalbenexClientService clientService,
            ZalbenexClientLoadouts clientLoadouts,
            ICoroutine coroutineService,
            BuildSettings buildSettings,
            RoundEndStats roundEndStats,
            ShowImmersionModeSignal showImmersionModeSignal,
            PostJoinRoomSignal postJoinRoomSignal)
        {
            _logger = logger;
            _stateChangedSignal = gameplayUIStateChangeSignal;
            _localPlayerCreatedSignal = localPlayerCreatedSignal;
            _gameStateChangedSignal = gameStateChangedSignal;
            _joinGameDeniedSignal = joinRequestDenied;
            _spectateRequestDeniedSignal = spectateRequestDenied;
            _spectateRequestGrantedSignal = spectateRequestGranted;
            _updateWeaponImageSignal = updateWeaponImageSignal;
            _visualDataService = visualDataService;
            _loadoutConfirmedSignal = loadoutConfirmedSignal;
            _setPerkIconSignal = setPerkIconSignal;
            _showLoadoutSignal = showLoadoutSignal;
            _perkDataSignal = updatePerkDataSignal;
            _dataService = dataService;
            _sceneLoader = sceneLoader;
            _clientLoadouts = clientLoadouts;
            _zalbenexClientService = clientService;
            _coroutineService = coroutineService;
            _buildSettings = buildSettings;
            _roundEndStats = roundEndStats;
            _showImmersionModeSignal = showImmersionModeSignal;
            _postJoinRoomSignal = postJoinRoomSignal;

            if (_stateChangedSignal == null)
            {
                _logger.LogError("Unable to find state changed signal!");
            }

            if (_roundEndStats == null)
            {
                _logger.LogError("_roundEndStats is null!");
            }

            if (_localPlayerCreatedSignal != null)
            {
                _localPlayerCreatedSignal.Register(OnLocalPlayerCreated);
            }
            else
            {
                _logger.LogError("Unable to find local player created signal");
            }
            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Register(OnGameStateChanged);
            }
            else
            {
                _logger.LogError("GameMode reference not found!");
            }

            if (_joinGameDeniedSignal != null)
            {
                _joinGameDeniedSignal.Register(OnJoinGameDenied);
            }
            else
            {
                _logger.LogError("Join game denied signal not found!");
            }

            // The two spectate signals are optional: a null one is skipped without any log entry.
            if (_spectateRequestDeniedSignal != null)
            {
                _spectateRequestDeniedSignal.Register(OnSpectateDenied);
            }

            if (_spectateRequestGrantedSignal != null)
            {
                _spectateRequestGrantedSignal.Register(OnSpectateGranted);
            }

            if (_visualDataService == null)
            {
                _logger.LogError("visual data service not found!");
            }

            if (_loadoutConfirmedSignal != null)
            {
                _loadoutConfirmedSignal.Register(OnLoadoutConfirmed);
            }
            else
            {
                _logger.LogError("Request loadout signal not found!");
            }

            if (_setPerkIconSignal == null)
            {
                _logger.LogError("Set perk icon signal not found!");
            }

            if (_showLoadoutSignal != null)
            {
                _showLoadoutSignal.Register(OnShowLoadout);
            }
            else
            {
                _logger.LogError("Show loadout signal not found!");
            }

            if (_dataService == null)
            {
                _logger.LogError("Data service not found!");
            }

            if (_sceneLoader == null)
            {
                _logger.LogError("Scene loader not found!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError("CoroutineService not injected!");
            }

            // Any change to the local player's loadouts reported by the client loadouts reopens
            // loadout selection through OnLoadoutChanged.
            if (_clientLoadouts != null)
            {
                _clientLoadouts.LocalPlayerLoadoutChanged += OnLoadoutChanged;
            }
            else
            {
                _logger.LogError("Client loadouts not found!");
            }

            if (_buildSettings == null)
            {
                _logger.LogError("_buildSettings not injected!");
            }

            // This signal exposes a plain C# event, so it is attached with += and must be detached
            // with -= in Dispose.
            if (_showImmersionModeSignal != null)
            {
                _showImmersionModeSignal.Event += OnImmersionMode;
            }
            else
            {
                _logger.LogError("Show immersion mode signal not injected!");
            }

            if (_postJoinRoomSignal != null)
            {
                // A room joined again (after a reconnect) starts as a room joined from the menus does
                _postJoinRoomSignal.Register(LateInitialize);
            }
        }

        /// <summary>
        /// If the client already has a game instance with a local player, the screen goes straight
        /// to SelectLoadout; otherwise it waits in Pending until a game-state or loadout event
        /// moves it on. A request made while in RoundOver is ignored by ChangeUIState.
        /// </summary>
        public void LateInitialize()
        {
            if (_zalbenexClientService != null && _zalbenexClientService.GameInstance != null &&
                _zalbenexClientService.GameInstance.LocalPlayer != null)
            {
                ChangeUIState(GameplayUIState.SelectLoadout);
            }
            else
            {
                ChangeUIState(GameplayUIState.Pending);
            }
        }

        /// <summary>
        /// Does nothing unless the round is over; the timer check runs before the increment, so the
        /// scene request happens on the first tick that starts with at least TimeTilLobby seconds
        /// accumulated.
        /// </summary>
        public void Tick()
        {
            if (_state == GameplayUIState.RoundOver)
            {
                if (_timer >= TimeTilLobby)
                {
                    // The rewards screen needs all four conditions: a round result other than
                    // Invalid, build settings with the EndRoundRewards feature on, and a game
                    // instance with a local player; if any one fails, the lobby is loaded instead.
                    var nextScene = _roundEndStats != null && _roundEndStats.RoundResult != RoundResult.Invalid &&
                                    _buildSettings != null && _buildSettings.FeatureSettings.EndRoundRewards &&
                                    _zalbenexClientService.GameInstance != null &&
                                    _zalbenexClientService.GameInstance.LocalPlayer != null
                        ? ScreenId.EndRoundRewards
                        : ScreenId.Lobby;
                    _sceneLoader.LoadMenuScene(nextScene);
                }

                // Example: a tick that starts at 6.99 does not load, adds a 0.02 delta to reach
                // 7.01, and the next tick then requests the scene.
                _timer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Unsubscribes first and nulls the fields afterwards, because the unsubscribe calls need
        /// the stored references.
        /// </summary>
        public void Dispose()
        {
            if (_localPlayerCreatedSignal != null)
            {
                _localPlayerCreatedSignal.UnRegister(OnLocalPlayerCreated);
            }

            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.UnRegister(OnGameStateChanged);
            }

            if (_joinGameDeniedSignal != null)
            {
                _joinGameDeniedSignal.UnRegister(OnJoinGameDenied);
            }

            if (_spectateRequestDeniedSignal != null)
            {
                _spectateRequestDeniedSignal.UnRegister(OnSpectateDenied);
            }

            if (_spectateRequestGrantedSignal != null)
            {
                _spectateRequestGrantedSignal.UnRegister(OnSpectateGranted);
            }

            if (_loadoutConfirmedSignal != null)
            {
                _loadoutConfirmedSignal.UnRegister(OnLoadoutConfirmed);
            }

            // The spawn and despawn handlers were attached in OnLocalPlayerCreated; only the pawn
            // currently stored in _localPlayer is detached here.
            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned -= OnLocalPlayerDespawned;
            }

            if (_showLoadoutSignal != null)
            {
                _showLoadoutSignal.UnRegister(OnShowLoadout);
            }

            if (_clientLoadouts != null)
            {
                _clientLoadouts.LocalPlayerLoadoutChanged -= OnLoadoutChanged;
            }

            if (_showImmersionModeSignal != null)
            {
                _showImmersionModeSignal.Event -= OnImmersionMode;
            }

            if (_postJoinRoomSignal != null)
            {
                _postJoinRoomSignal.UnRegister(LateInitialize);
            }

            _logger = null;
            _stateChangedSignal = null;
            _localPlayerCreatedSignal = null;
            _gameStateChangedSignal = null;
            _joinGameDeniedSignal = null;
            _spectateRequestDeniedSignal = null;
            _spectateRequestGrantedSignal = null;
            _updateWeaponImageSignal = null;
            _visualDataService = null;
            _loadoutConfirmedSignal = null;
            _setPerkIconSignal = null;
            _localPlayer = null;
            _showLoadoutSignal = null;
            _dataService = null;
            _clientLoadouts = null;
            _zalbenexClientService = null;
            _perkVisual = null;
            _buildSettings = null;
            _roundEndStats = null;
            _showImmersionModeSignal = null;
            _postJoinRoomSignal = null;
        }

        /// <summary>
        /// The only place _state changes and the signal fires; every handler that changes the
        /// screen goes through it.
        /// </summary>
        private void ChangeUIState(GameplayUIState state)
        {
            // In immersion mode only SelectLoadout, Spawned, Pending and RoundOver pass. Anything
            // else, such as Spectating or Dead, becomes None, and this branch skips the same-state
            // and RoundOver checks, so it fires on every such call. Example: immersion on, then a
            // despawn requests Dead, and None is fired.
            if (_immersionMode && state != GameplayUIState.SelectLoadout && state != GameplayUIState.Spawned &&
                state != GameplayUIState.Pending && state != GameplayUIState.RoundOver)
            {
                _state = GameplayUIState.None;
                _stateChangedSignal.Fire(_state);
            }
            else
            {
                // Duplicate requests are dropped, and RoundOver is final here: once it is set, no
                // later request in this branch replaces it, and the screen only leaves it through
                // the scene load in Tick.
                if (_state != state && _state != GameplayUIState.RoundOver)
                {
                    _state = state;
                    _stateChangedSignal.Fire(_state);
                }
            }
        }

        /// <summary>
        /// Keeps the created pawn, follows its spawn and despawn events, looks up the perk visuals
        /// by the pawn's perk ID, and sends both the visual data and the raw perk data to the HUD
        /// listeners.
        /// </summary>
        private void OnLocalPlayerCreated(PawnFacade PawnFacade)
        {
            _localPlayer = PawnFacade;
            if (_localPlayer != null)
            {
                _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
                _localPlayer.PawnDespawned += OnLocalPlayerDespawned;
                _perkVisual = _visualDataService.GetPerk(_localPlayer.Perk.ID);
                _setPerkIconSignal.Fire(_perkVisual);
                _perkDataSignal.Fire(_localPlayer.Perk);
            }
            else
            {
                _logger.LogError("Invalid local player!");
            }
        }

        /// <summary>
        /// A ghosted spawn is shown as spectating, and a normal spawn as the in-play HUD.
        /// </summary>
        private void OnLocalPlayerSpawned(bool isGhosted)
        {
            ChangeUIState(isGhosted ? GameplayUIState.Spectating : GameplayUIState.Spawned);
        }

        private void OnLocalPlayerDespawned()
        {
            // A despawn while spectating keeps the Spectating screen instead of switching to Dead.
            if (_state != GameplayUIState.Spectating)
            {
                ChangeUIState(GameplayUIState.Dead);                
            }
        }

        /// <summary>
        /// Starting, Skirmish and Progress each reopen loadout selection, but only when a local
        /// player exists. GameOver enters RoundOver whether or not a local player exists. Any other
        /// state, or those three without a player, leaves the screen unchanged.
        /// </summary>
        private void OnGameStateChanged(NorviRio.Core.GameState gameState)
        {
            if (_zalbenexClientService != null && _zalbenexClientService.GameInstance != null &&
                _zalbenexClientService.GameInstance.LocalPlayer != null &&
                (gameState == NorviRio.Core.GameState.Starting ||
                 gameState == NorviRio.Core.GameState.Skirmish ||
                 gameState == NorviRio.Core.GameState.Progress))
            {
                ChangeUIState(GameplayUIState.SelectLoadout);
            }
            else if (gameState == NorviRio.Core.GameState.GameOver)
            {
                // The reset happens even if the state is already RoundOver, so a repeated GameOver
                // restarts the seven-second countdown.
                _timer = 0f;
                ChangeUIState(GameplayUIState.RoundOver);
            }
        }

        /// <summary>
        /// The denial status is not inspected; every denial returns the screen to Pending.
        /// </summary>
        private void OnJoinGameDenied(NorviRio.Server.JoinGameStatus status)
        {
            ChangeUIState(GameplayUIState.Pending);
        }

        /// <summary>
        /// A refused spectate request also falls back to Pending.
        /// </summary>
        private void OnSpectateDenied()
        {
            ChangeUIState(GameplayUIState.Pending);
        }

        private void OnSpectateGranted()
        {
            ChangeUIState(GameplayUIState.Spectating);
        }

        /// <summary>
        /// Does not change the screen; it resolves the weapon's visual data and forwards it with
        /// the primary or secondary slot flag to update the HUD weapon image. An unknown ID is only
        /// logged.
        /// </summary>
        private void OnLoadoutConfirmed(int weaponID, bool isPrimary)
        {
            var weaponData = _visualDataService.GetWeapon(weaponID);
            if (weaponData != null)
            {
                _updateWeaponImageSignal.Fire(isPrimary, weaponData);
            }
            else
            {
                _logger.LogError("weaponData could not be found {0}", weaponID);
            }
        }

        /// <summary>
        /// An explicit request to show the loadout screen, which is ignored after RoundOver like
        /// any other request.
        /// </summary>
        private void OnShowLoadout()
        {
            ChangeUIState(GameplayUIState.SelectLoadout);
        }

        /// <summary>
        /// The loadout array is not read; any change simply reopens selection.
        /// </summary>
        private void OnLoadoutChanged(NorviRio.Core.LoadoutInfo[] loadouts)
        {
            ChangeUIState(GameplayUIState.SelectLoadout);
        }

        /// <summary>
        /// Only stores the flag; it takes effect on the next ChangeUIState call, so the current
        /// screen is not changed straight away.
        /// </summary>
        private void OnImmersionMode(bool show)
        {
            _immersionMode = show;
        }
    }
}
