/*
 * Drives the on-screen round countdown and the announcer lines from two signals: ticks of the
 * remaining time and changes of game state. State changes show a banner word (FIGHT, OVERTIME,
 * ROUND OVER) and play the matching voice line. Timer ticks are rounded up to whole seconds and
 * reacted to once per new second. They show the last five seconds as digits and play the three,
 * two, one and one-minute calls. Initialize must run after injection, since it subscribes to both
 * signals and syncs with the game state already in effect.
 */
using System;
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Utility;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.Tweens;
using Source.Game.Objects.GameMode;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public sealed class CountdownTimerController : ICountdownTimerController
    {
        /// <summary>
        /// Whole seconds at or below which the remaining time is shown as a number on screen.
        /// </summary>
        private const int MininumTimeLeft = 5;
        private static readonly string Fight = "FIGHT";
        private static readonly string RoundOver = "ROUND OVER";
        private static readonly string Overtime = "OVERTIME";

        private ISBMLog _logger;
        private ICountdownTimerView _view;
        /// <summary>
        /// Last whole second handled, so each second shows and sounds once even when the timer
        /// signal fires many times within it.
        /// </summary>
        private short _timeLeft;
        /// <summary>
        /// Current game state; it decides whether timer ticks count and which announcements apply.
        /// </summary>
        private GameState _state;
        private GameTimerChangedSignal _timerChangedSignal;
        private GameStateChangedSignal _gameStateChangedSignal;
        private IZalbenexClientService _clientService;

        [Inject]
        private ISBMLog Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        [Inject]
        public ICountdownTimerView View
        {
            get { return _view; } 
            set { _view = value; }
        }

        [Inject]
        public GameTimerChangedSignal GameTimerChangedSignal
        {
            get { return _timerChangedSignal; }
            set { _timerChangedSignal = value; }
        }

        [Inject]
        public GameStateChangedSignal GameStateChanged
        {
            get { return _gameStateChangedSignal; }
            set { _gameStateChangedSignal = value; }
        }

        [Inject]
        public IZalbenexClientService ZalbenexClientService
        {
            set { _clientService = value; }
        }

        [Inject]
        public GameModeFacade GameModeFacade { get; set; }
        
        public void Initialize()
        {
            // Hide the UI
            if (!ReferenceEquals(_view, null))
            {
                _view.Display(false);    
            }
            else
            {
                _logger.LogError("view reference not injected!");
            }
            
            // Register to listen for timer changes
            if (_timerChangedSignal != null)
            {
                _timerChangedSignal.Register(OnTimerChanged);
            }
            else
            {
                _logger.LogError("Failed to inject the _timerChangedSignal");    
            }
            
            // Register to listen for state changes
            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Register(OnGameStateChanged);   
            }
            else
            {
                _logger.LogError("failed to inject _gameStateChangedSignal!");
            }

            // When the game is already past its normal play phase, the banner and audio for that
            // state play right away. Progress is skipped so a late join does not show FIGHT.
            if (GameModeFacade.CurrentState != GameState.Progress)
            {
                OnGameStateChanged(GameModeFacade.CurrentState);
            }

            // The state is then taken from the live game mode when there is one, overriding what
            // the call above stored.
            if (_clientService != null)
            {
                var gameCore = _clientService.GameInstance;
                if (gameCore?.GameMode != null)
                {
                    _state = gameCore.GameMode.State;
                }
            }
        }

        public void Dispose()
        {
            if (_timerChangedSignal != null)
            {
                _timerChangedSignal.UnRegister(OnTimerChanged);
            }
            
            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.UnRegister(OnGameStateChanged);
            }

            _timerChangedSignal = null;
            _gameStateChangedSignal = null;
            GameModeFacade = null;
        }

        private void OnTimerChanged(double timeLeft)
        {
            if (_view == null)
            {
                return;
            }

            // Rounding up keeps the count honest. For example, 4.2 seconds left shows 5 and
            // becomes 4 only once 4.0 or less remains.
            short roundedTimeLeft = (short)Math.Ceiling(timeLeft);

            // Only these states react to the timer; any other state ignores ticks.
            switch (_state)
            {
                case GameState.Starting:
                case GameState.Progress:
                case GameState.Overtime:
                case GameState.SuddenDeath:
                case GameState.GameOver:
                    if (roundedTimeLeft != _timeLeft)
                    {
                        // The digits appear only for 5 down to 1, never for 0 or negative values.
                        if (roundedTimeLeft <= MininumTimeLeft && roundedTimeLeft > 0)
                        {
                            // show the countdown
                            _view.ShowCountdown(LUTUtility.GetIntStringFromLUT(roundedTimeLeft));
                        }

                        // Play audio
                        if (roundedTimeLeft == 3)
                        {
                            // Three, two and one each get their own voice clip, and those seconds
                            // still show digits as well.
                            _view.PlayThreeAudio();
                        }
                        else if (roundedTimeLeft == 2)
                        {
                            _view.PlayTwoAudio();
                        }
                        else if (roundedTimeLeft == 1)
                        {
                            _view.PlayOneAudio();
                        }
                        else if (_state != GameState.GameOver && roundedTimeLeft == 60)
                        {
                            // The one-minute call is skipped in GameOver, where the timer counts
                            // something other than the round time.
                            _view.PlayOneMinuteRemainingAudio();
                        }
                        
                        // The rounded value is stored only when it changed, so the checks above
                        // run once per second.
                        _timeLeft = roundedTimeLeft;
                    }

                    break;
            }
        }

        /// <summary>
        /// Stores the new state first, so the next timer tick is judged against it.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            _state = state;
            switch (_state)
            {
                case GameState.Starting:
                    _view.PlayStartingAudio();
                    break;
                case GameState.Progress:
                    _view.ShowCountdown(Fight);
                    _view.PlayFightAudio();
                    break;
                case GameState.GameOver:
                    // Check if pawn is null, which indicates the game is over
                    if (_clientService.LocalPlayer == null)
                    {
                        _view.ShowCountdown(RoundOver);
                        _view.PlayRoundOverAudio();
                    }

                    break;
                // Overtime and sudden death share one banner and one voice line.
                case GameState.Overtime:
                case GameState.SuddenDeath:
                    _view.ShowCountdown(Overtime);
                    _view.PlayOvertimeAudio();
                    break;
            }

        }
    }
}
