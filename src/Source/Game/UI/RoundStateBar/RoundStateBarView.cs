/*
 * Drives the in-match bar that shows the clock, the two scores and a rotating status line. Awake
 * checks the inspector references, starts the animator collapsed and visible, and schedules the
 * first status rotation. Initialize then subscribes to game signals and seeds both scores from
 * GameModeFacade, and OnDestroy unsubscribes again. Each Tick past _nextStatusChangeTime moves the
 * status line on through mode name, goal text and standing, holding each for four seconds. Those
 * texts are cached fields that the signal handlers rewrite: a game-mode change sets the mode and
 * goal text, and score signals set the winning, losing or tied standing along with the score
 * labels.
 */
using System;
using TMPro;
using UnityEngine;
using NorviRio.Core;
using SBM.Utility;
using Source.Game.UI.Localization;
using Source.Game.Objects.GameMode;
using Source.Game.UI.Signals;
using Source.Core.Caches;
using Source.Game.Objects.Players.Client;
using Source.Core.ZalbenexClientService;
using SBM.DependencyInjection;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SBM;
using SBM.DependencyInjection.Signals;
using SBM.Tickers;
using Source.Game.UI.Gameplay;

namespace Source.Game.UI.RoundStateBar
{
    /// <summary>
    /// Responsible for controlling what gets written to the UI in the round state bar
    /// </summary>
    public sealed class RoundStateBarView : SBMBehaviour, IRoundStateBarView, IInitialize, ITickable
    {
        //fields
        private const float StatusStateChangeTime = 4.0f;
        private const short ExpandedTimeLeft = 5;

        /// <summary>
        /// Current position in the status rotation; NextStatusState advances it and wraps it modulo
        /// 3.
        /// </summary>
        private StatusTextState _statusTextState;
        /// <summary>
        /// Time.time value after which Tick advances the rotation.
        /// </summary>
        private float _nextStatusChangeTime;
        private PlayerCreatedSignal _playerCreated;

        //dependencies
        private GameModeFacade _gameModeFacade;
        private SetScoreDisplaySignal _setScoreDisplaySignal;
        private GameStateChangedSignal _gameStateChanged;
        private TeamScoreChangedSignal _teamScoreChanged;
        private GameTimerChangedSignal _timerChanged;
        private IDataService _dataService;
        private IZalbenexClientService _clientService;
        private GameModeChangedSignal _gameModeChangedSignal;
        /// <summary>
        /// Last known team totals, kept so that a score update for one team can be compared against
        /// the other team's value to pick the standing.
        /// </summary>
        private int _friendlyScoreCount = 0;
        private int _enemyScoreCount = 0;
        private ILocalization _localization;
        private RequestLoadoutSignal _requestLoadOutSignal;
        private GameplayUIStateChangeSignal _gameplayUIStateChangeSignal;

        /// <summary>
        /// Setter-only properties serve as injection points; each one just stores the value in its
        /// backing field, and Initialize later checks that field.
        /// </summary>
        [Inject]
        private SetScoreDisplaySignal SetScoreDisplaySignal
        {
            set
            {
                _setScoreDisplaySignal = value;
            }
        }

        [Inject]
        private GameStateChangedSignal GameStateChanged
        {
            set
            {
                _gameStateChanged = value;
            }
        }

        [Inject]
        private TeamScoreChangedSignal TeamScoreChanged
        {
            set
            {
                _teamScoreChanged = value;
            }
        }

        [Inject]
        private GameTimerChangedSignal GameTimerChanged
        {
            set
            {
                _timerChanged = value;
            }
        }

        [Inject]
        private IDataService DataService
        {
            set
            {
                _dataService = value;
            }
        }

        [Inject]
        private IZalbenexClientService ZalbenexClientService
        {
            set
            {
                _clientService = value;
            }
        }

        [Inject]
        private GameModeChangedSignal GameModeChanged
        {
            set
            {
                _gameModeChangedSignal = value;
            }
        }

        [Inject]
        private ILocalization Localization
        {
            set
            {
                _localization = value;
            }
        }

        [Inject]
        private RequestLoadoutSignal RequestLoadoutSignal
        {
            set
            {
                _requestLoadOutSignal = value;
            }
        }

        [Inject]
        private GameModeFacade GameModeFacade
        {
            set
            {
                _gameModeFacade = value;
            }
        }

        [Inject]
        private PlayerCreatedSignal PlayerCreatedSignal
        {
            set
            {
                _playerCreated = value;
            }
        }

        [Inject]
        private GameplayUIStateChangeSignal GameplayUIStateChangeSignal
        {
            set
            {
                _gameplayUIStateChangeSignal = value;
            }
        }


        //components
        [SerializeField]
        private TextMeshProUGUI _clockText = default;
        [SerializeField]
        private TextMeshProUGUI _friendlyScore = default;
        [SerializeField]
        private TextMeshProUGUI _enemyScore = default;
        [SerializeField]
        private TextMeshProUGUI _statusText = default;
        [SerializeField]
        private Animator _animator = default;

        /// <summary>
        /// Rotating status strings. They stay empty until a game-mode change or score signal fills
        /// them, and SetStatusText skips empty ones, so the previous text stays on screen.
        /// </summary>
        private string _modeName = string.Empty;
        private string _goalText = string.Empty;
        private string _standingText = string.Empty;
        /// <summary>
        /// Last whole second written to the clock; -1 makes sure the first timer event always
        /// writes the text.
        /// </summary>
        private int _prevTime = -1;
        /// <summary>
        /// Animator parameter ids, hashed once and shared by all instances.
        /// </summary>
        private static readonly int AnimatorParameterExpanded = Animator.StringToHash("Expanded");
        private static readonly int AnimatorParameterVisible = Animator.StringToHash("Visible");

        //unity methods
        #region Unity Methods

        protected override void Awake()
        {
            // ReferenceEquals bypasses Unity's overloaded null comparison, so only a field that
            // was never assigned in the inspector is reported here.
            if (ReferenceEquals(_clockText, null))
            {
                LogError("Clock Text has not been hooked up in the inspector! GameObject: {0}", name);
            }

            if (ReferenceEquals(_friendlyScore, null))
            {
                LogError("Friendly Score text has not been hooked up in the inspector! GameObject: {0}", name);
            }

            if (ReferenceEquals(_enemyScore, null))
            {
                LogError("Enemy Score text has not been hooked up in the inspector! GameObject: {0}", name);
            }

            if (ReferenceEquals(_statusText, null))
            {
                LogError("Status text has not been hooked up in the inspector! GameObject: {0}", name);
            }

            if (!ReferenceEquals(_animator, null))
            {
                // The bar starts collapsed and visible.
                _animator.SetBool(AnimatorParameterExpanded, false);
                _animator.SetBool(AnimatorParameterVisible, true);
            }
            else
            {
                LogError("Animator has not been hooked up in the inspector! GameObject: {0}", name);
            }


            // While _modeName is still empty this leaves the status text unchanged, because
            // SetStatusText ignores empty strings.
            SetStatusText(_modeName);
            _nextStatusChangeTime = Time.time + StatusStateChangeTime;
        }
        #endregion


        //Interface Methods
        #region IRoundStateBar Interface
        public void Initialize()
        {
            // Each signal is subscribed only if it was injected; a missing one is logged and its
            // handler never runs.
            if (_setScoreDisplaySignal != null)
            {
                _setScoreDisplaySignal.Register(OnSetScoreDisplaySignal);
            }
            else
            {
                _logger.LogError("Failed to inject SetScoreDisplaySignal!");
            }

            if (_timerChanged == null)
            {
                _logger.LogError("Failed to inject the timer changed signal");
            }
            else
            {
                _timerChanged.Register(OnTimerChanged);
            }

            if (_gameStateChanged == null)
            {
                _logger.LogError("Failed to injected the game state changed signal");
            }
            else
            {
                _gameStateChanged.Register(OnGameStateChanged);
            }

            if (_teamScoreChanged == null)
            {
                _logger.LogError("Failed to injected the team score changed signal");
            }
            else
            {
                _teamScoreChanged.Register(OnScoreChanged);
            }

            if (_dataService == null)
            {
                _logger.LogError("Data Service Failed To Be Injected");
            }

            if (_gameModeChangedSignal != null)
            {
                _gameModeChangedSignal.Register(OnGameModeChanged);
            }
            else
            {
                LogError("Game Mode State Signal Failed to be injected");
            }

            if (_localization == null)
            {
                LogError("Localization failed to be injected");
            }

            if (_requestLoadOutSignal != null)
            {
                _requestLoadOutSignal.Register(OnLoadoutRequested);
            }
            else
            {
                LogError("Request Loadout Signal Failed to be injected");
            }

            if (_gameModeFacade == null)
            {
                LogError("Failed to inject game mode facade");
            }

            if (_playerCreated != null)
            {
                _playerCreated.Event += OnPlayerCreated;
            }
            else
            {
                LogError("Failed to inject player created signal");
            }

            if (_gameplayUIStateChangeSignal != null)
            {
                _gameplayUIStateChangeSignal.Event += OnGameplayUIStateChagned;
            }
            else
            {
                LogError($"Unable to injected {nameof(_gameplayUIStateChangeSignal)} signal!");
            }

            // Until a score update arrives, the standing slot shows the localized VS text.
            _standingText = _localization.GetString((int)LocID.VS);

            // Seeds both score labels from the facade's current totals, so the bar does not wait
            // for the next score change.
            OnScoreChanged(GameTeam.Team1, _gameModeFacade.TeamOneScore);
            OnScoreChanged(GameTeam.Team2, _gameModeFacade.TeamTwoScore);
        }

        public void Tick()
        {
            // Called every frame by the ticker; the comparison uses game time, so the rotation
            // pauses while time is scaled to zero.
            if (Time.time > _nextStatusChangeTime)
            {
                NextStatusState();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_setScoreDisplaySignal != null)
            {
                _setScoreDisplaySignal.UnRegister(OnSetScoreDisplaySignal);
            }

            if (_teamScoreChanged != null)
            {
                _teamScoreChanged.UnRegister(OnScoreChanged);
            }

            if (_timerChanged != null)
            {
                _timerChanged.UnRegister(OnTimerChanged);
            }

            if (_gameStateChanged != null)
            {
                _gameStateChanged.UnRegister(OnGameStateChanged);
            }

            if (_gameModeChangedSignal != null)
            {
                _gameModeChangedSignal.UnRegister(OnGameModeChanged);
            }

            if (_requestLoadOutSignal != null)
            {
                _requestLoadOutSignal.UnRegister(OnLoadoutRequested);
            }

            _playerCreated.Event -= OnPlayerCreated;
            _gameplayUIStateChangeSignal.Event -= OnGameplayUIStateChagned;

            _setScoreDisplaySignal = null;
            _timerChanged = null;
            _gameStateChanged = null;
            _teamScoreChanged = null;
            _requestLoadOutSignal = null;
            _playerCreated = null;
            _gameplayUIStateChangeSignal = null;
        }


        /// <summary>
        /// Hiding only deactivates the GameObject; showing also sets the animator's Visible flag
        /// back to true.
        /// </summary>
        public void Display(bool show = true)
        {
            gameObject.SetActive(show);

            if (show && !ReferenceEquals(_animator, null))
            {
                _animator.SetBool(AnimatorParameterVisible, show);
            }
        }

        /// <summary>
        /// Null or empty messages are ignored, leaving whatever text was shown before.
        /// </summary>
        public void SetStatusText(string message)
        {
            if (_statusText != null && (!String.IsNullOrEmpty(message)))
            {
                _statusText.text = message;
            }
        }

        public void SetExpanded(bool expanded)
        {
            if (!ReferenceEquals(_animator, null))
            {
                _animator.SetBool(AnimatorParameterExpanded, expanded);
            }
        }

        #endregion

        private void ClearScores()
        {
            // Both labels are reset to 0, but the cached team totals and the standing text keep
            // their values.
            _friendlyScore.text = LUTUtility.GetIntStringFromLUT(0);
            _enemyScore.text = LUTUtility.GetIntStringFromLUT(0);
        }

        public void NextStatusState()
        {
            // Advances the stored state and wraps its integer value modulo 3, so the rotation
            // cycles through the enum values 0, 1 and 2.
            _statusTextState = (StatusTextState)(((int)++_statusTextState) % 3);
            switch (_statusTextState)
            {
                case StatusTextState.Mode:
                    {
                        SetStatusText(_modeName);
                        break;
                    }
                case StatusTextState.Goal:
                    {
                        SetStatusText(_goalText);
                        break;
                    }
                case StatusTextState.ScoreStanding:
                    {
                        // The standing is stored in its localized case and only upper-cased when
                        // shown.
                        SetStatusText(_standingText.ToUpper());
                        break;
                    }
            }
            // Each state is held for StatusStateChangeTime (4 seconds) from the moment it is
            // shown, whether it was reached from Tick or by a direct call.
            _nextStatusChangeTime = Time.time + StatusStateChangeTime;
        }

        //Signal Response Methods
        #region Signal Response Methods


        private void OnSetScoreDisplaySignal(int friendlyScore, int enemyScore)
        {
            // Sets scores directly, without touching the cached team totals. For example, friendly
            // 12 and enemy 9 gives WINNING, and equal scores give TIED.
            _standingText = _localization.GetString((int)(friendlyScore > enemyScore ? LocID.WINNING : friendlyScore < enemyScore ? LocID.LOSING : LocID.TIED));

            if (_friendlyScore != null)
            {
                _friendlyScore.text = LUTUtility.GetIntStringFromLUT(friendlyScore);
            }

            if (_enemyScore != null)
            {
                _enemyScore.text = LUTUtility.GetIntStringFromLUT(enemyScore);
            }
        }

        private void OnTimerChanged(double time)
        {
            // Rounds up, so 59.2 seconds left counts as 60. The text is rebuilt only when that
            // whole second changes, which means at most once per second.
            int t = Mathf.CeilToInt((float)time);

            if(_prevTime != t)
            {
                _prevTime = t;
                _clockText.text = LUTUtility.GetMinuteAndSecondsString(t);
            }
        }

        /// <summary>
        /// A null GameMode counts as team based, because "?.IsTeamBased != false" is true both for
        /// null and for true.
        /// </summary>
        private void OnScoreChanged(GameTeam state, int score)
        {
            // Outside team modes the bar shows the players' scores (SetScoreDisplaySignal) instead
            if(_clientService != null && _clientService.GameInstance != null && _clientService.GameInstance.GameMode?.IsTeamBased != false)
            {
                // CompareTeam on the local player decides whether the scoring team counts as
                // friendly; with no local player, Team1 is treated as friendly.
                bool isTeam1 = false;
                if(_clientService.GameInstance.LocalPlayer != null)
                {
                    isTeam1 = _clientService.GameInstance.LocalPlayer.CompareTeam(state);
                }
                else
                {
                    isTeam1 = (state == GameTeam.Team1);
                }

                if (isTeam1)
                {
                    _friendlyScoreCount = score;
                }
                else
                {
                    _enemyScoreCount = score;
                }

                // The standing compares both cached totals: if friendly is updated to 3 after
                // enemy reached 5 earlier, the result is LOSING.
                if (_friendlyScoreCount > _enemyScoreCount)
                {
                    _standingText = _localization.GetString((int)LocID.WINNING);
                }
                else if (_friendlyScoreCount < _enemyScoreCount)
                {
                    _standingText = _localization.GetString((int)LocID.LOSING);
                }
                else
                {
                    _standingText = _localization.GetString((int)LocID.TIED);
                }

                if (isTeam1)
                {
                    _friendlyScore.text = LUTUtility.GetIntStringFromLUT(score);
                }
                else
                {
                    _enemyScore.text = LUTUtility.GetIntStringFromLUT(score);
                }
            }
            
        }

        private void OnGameStateChanged(GameState state)
        {
            switch (state)
            {
                case GameState.Idle:
                case GameState.Skirmish:
                    {
                        ClearScores();
                        break;
                    }
                case GameState.GameOver:
                    {
                        Display(false);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// The goal text is found by parsing the mode's Key plus "_goal" as a LocID name, and
        /// Enum.Parse throws ArgumentException if no such LocID exists. Each "#" in the upper-cased
        /// text is then replaced by GoalLimit, e.g. "reach # kills" with a limit of 30 becomes
        /// "REACH 30 KILLS".
        /// </summary>
        private void OnGameModeChanged(int gameModeId)
        {
            GameMode gameMode = _dataService.GetGameMode(gameModeId);
            _modeName = gameMode.Name.ToUpper();
            _goalText = _localization.GetString((int)Enum.Parse(typeof(LocID),gameMode.Key + "_goal")).ToUpper();
            _goalText = _goalText.Replace("#", gameMode.GoalLimit.ToString());
        }

        /// <summary>
        /// Clearing the standing makes the standing slot keep the previous text, since
        /// SetStatusText ignores empty strings, until a score signal sets it again.
        /// </summary>
        private void OnLoadoutRequested(int loadoutIndex)
        {
            _standingText = string.Empty;
        }

        /// <summary>
        /// Only the owning player's creation triggers a refresh, because friendly and enemy labels
        /// are assigned relative to the local player's team.
        /// </summary>
        private void OnPlayerCreated(PlayerFacade player)
        {
            if(player.IsOwner)
            {
                OnScoreChanged(GameTeam.Team1, _gameModeFacade.TeamOneScore);
                OnScoreChanged(GameTeam.Team2, _gameModeFacade.TeamTwoScore);
            }
        }

        /// <summary>
        /// Entering spectating resolves both scores again against the current local player.
        /// </summary>
        private void OnGameplayUIStateChagned(GameplayUIState uiState)
        {
            if(uiState == GameplayUIState.Spectating)
            {
                OnScoreChanged(GameTeam.Team1, _gameModeFacade.TeamOneScore);
                OnScoreChanged(GameTeam.Team2, _gameModeFacade.TeamTwoScore);
            }
        }

        #endregion
    }
}
