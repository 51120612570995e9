/*
 * Turns networked game-mode state into signals for the client. SetEntity supplies the mode. Each
 * snapshot arrives first as OnPreSnapshotReceived, which keeps the previous state and announces
 * host changes. OnSnapshotReceived then compares the live mode with that previous state and fires
 * phase, mode, map and score signals for whatever changed. Initialize subscribes to the post-tick
 * signal so the timer is re-sent every tick, and Dispose unsubscribes.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using Source.Core.ZalbenexClientService;
using Neon.Core;
using Neon.Core.Entities;
using NorviRio.Core;
using NorviRio.Data;
using SBM.Logging;
using System;
using Neon.Core.IO;
using NeonUnityClient;
using Source.Game.Factories;
using UnityEngine;

namespace Source.Game.Objects.GameMode
{
    public class GameModeFacade : IEntityFacade, IInitialize, IDisposable
    {
        private IGameMode _mode;
        private int _currentMapID;
        /// <summary>
        /// Snapshot state from before the latest update. It is null until the first snapshot, which
        /// makes OnSnapshotReceived treat everything as changed.
        /// </summary>
        private GameModeNetState _previousNetState;
        
        /// <summary>
        /// Dependencies arrive through these write-only setters, and Initialize only logs the ones
        /// that are missing.
        /// </summary>
        [Inject] private ISBMLog Logger { set { _logger = value; } }
        [Inject] private GameStateChangedSignal GameStateChanged { set { _gameStateChanged = value; } }
        [Inject] private TeamScoreChangedSignal TeamScoreChanged { set { _teamScoreChanged = value; } }
        [Inject] private GameTimerChangedSignal GameTimerChanged { set { _timerChanged = value; } }
        [Inject] private GameModeChangedSignal GameModeChanged { set { _gameModeChangedSignal = value; } }
        [Inject] private MapChangedSignal MapChanged { set { _mapChangedSignal = value; } }
        [Inject] private CustomGameHostChangedSignal CustomGameHostChangedSignal { set { _customGameHostChangedSignal = value; } }
        
        [Inject] private PostGameTickSignal PostGameTickSignal { get; set; }

        private ISBMLog _logger;
        private GameStateChangedSignal _gameStateChanged;
        private TeamScoreChangedSignal _teamScoreChanged;
        private GameTimerChangedSignal _timerChanged;
        private GameModeChangedSignal _gameModeChangedSignal;
        private MapChangedSignal _mapChangedSignal;
        private CustomGameHostChangedSignal _customGameHostChangedSignal;

        public GameState CurrentState
        {
            // Reports Idle before SetEntity; the score properties have no such fallback and need a
            // mode.
            get { return _mode != null ? _mode.State : GameState.Idle; }
        }
        public int TeamOneScore
        {
            get { return _mode.Team1Score; }
        }
        public int TeamTwoScore
        {
            get { return _mode.Team2Score; }
        }
        public int MapID
        {
            get { return _currentMapID; }
        }

        public void Initialize()
        {
            if (_gameStateChanged == null)
            {
                _logger.LogError("Game state change signal not injected");
            }
            if (_teamScoreChanged == null)
            {
                _logger.LogError("Team score change signal not injected");
            }
            if (_timerChanged == null)
            {
                _logger.LogError("Timer change signal not injected");
            }
            if (_gameModeChangedSignal == null)
            {
                _logger.LogError("Game Mode changed signal failed to be injected");
            }
            if (_mapChangedSignal == null)
            {
                _logger.LogError("Map changed signal failed to be injected");
            }

            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event += PostGameTick;
            }
        }

        public void Dispose()
        {
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event -= PostGameTick;
            }
        }
        
        /// <summary>
        /// Fires the timer every tick, changed or not, once a mode is set.
        /// </summary>
        private void PostGameTick(float dt)
        {
            if (_mode != null)
            {
                _timerChanged.Fire(_mode.GameTimer);
            }
        }

        public virtual void OnEntityDespawned()
        {

        }

        /// <summary>
        /// Re-sends both scores on spawn, for team-based modes only.
        /// </summary>
        public virtual void OnEntitySpawned()
        {
            if (_mode.IsTeamBased)
            {
                _teamScoreChanged.Fire(GameTeam.Team1UNSC, _mode.Team1Score);
                _teamScoreChanged.Fire(GameTeam.Team2Covenant, _mode.Team2Score);
            }
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
            // Must run before OnSnapshotReceived, which reads this field. A prevState that is not
            // a GameModeNetState counts as no previous state.
            _previousNetState = prevState as GameModeNetState;

            GameModeNetState state = newState as GameModeNetState;

            // Fires on the first snapshot and whenever the host user ID differs. The ?. makes this
            // signal optional.
            if (_previousNetState == null || _previousNetState.CustomGameHostUserID != state.CustomGameHostUserID)
            {
                _customGameHostChangedSignal?.Fire(state.CustomGameHostUserID);
            }
        }

        public virtual void OnSnapshotReceived()
        {
            // With no previous state every block below fires, giving listeners a full initial
            // picture.
            bool started = _previousNetState == null;
            
            // Game Phase Changed
            if (started || (byte)_mode.State != _previousNetState.GamePhase)
            {
                // Phase is compared as a byte against GamePhase, and any phase change also
                // refreshes the stored map ID.
                _currentMapID = _mode.MapID;
                _gameStateChanged.Fire(_mode.State);

                // Map restart
                if (_previousNetState != null)
                {
                    GameState prevState = (GameState) _previousNetState.GamePhase;
                    // Leaving GameOver on the same map re-announces that map. Trace: GameOver on
                    // map 3, then GameOver on map 5 (the map block below skips it), then a new
                    // phase on map 5, which fires map 5 here.
                    if (prevState == GameState.GameOver && 
                        _mode.State != prevState &&
                        _mode.MapID == _previousNetState.MapID
                    )
                    {
                        _mapChangedSignal.Fire(_mode.MapID);
                    }
                }
            }

            // Game Mode Changed
            if (started || _mode.ModeInfo.ID != _previousNetState.GameModeID)
            {
                _gameModeChangedSignal.Fire(_mode.ModeInfo.ID);
            }

            // Map Changed
            if (started || _mode.MapID != _previousNetState.MapID)
            {
                // Map changes during GameOver are held back; the restart branch above fires them
                // once the phase moves on.
                if (_mode.State != GameState.GameOver)
                {
                    _currentMapID = _mode.MapID;
                    _mapChangedSignal.Fire(_mode.MapID);
                }
            }

            // Scores
            if (started || _mode.Team1Score != _previousNetState.Team1Score)
            {
                // Each team's score fires only when it differs from the previous snapshot.
                _teamScoreChanged.Fire(GameTeam.Team1UNSC, _mode.Team1Score);
            }
            if (started || _mode.Team2Score != _previousNetState.Team2Score)
            {
                _teamScoreChanged.Fire(GameTeam.Team2Covenant, _mode.Team2Score);
            }
        }
        
        public void SetEntity(INetworkedEntity entity)
        {
            // The cast throws for anything that is not an IGameMode; SupportsEntityType reports
            // which types pass.
            _mode = (IGameMode)entity;
        }

        public bool SupportsEntityType(Type entityType)
        {
            // True for IGameMode and for any type implementing it.
            return typeof(IGameMode).IsAssignableFrom(entityType);
        }
    }
}
