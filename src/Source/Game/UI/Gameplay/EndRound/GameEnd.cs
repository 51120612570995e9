/*
 * Shows the end-of-round results panel when the game state becomes GameOver: both scores, the
 * result text, an animator trigger and matching music and voice audio. After a fixed wait it hides
 * the panel and fires GameEndCompletedSignal. In team modes the scores come from the game mode
 * facade; otherwise they come from the values last cached from SetScoreDisplaySignal. With no
 * local player, or a spectating one, it skips the display and completes at once. Initialize
 * subscribes both handlers and OnDestroy removes them.
 */
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using SBM.Utility;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Game.Objects.GameMode;
using Source.Game.UI.Signals;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.EndRound
{
    /// <summary>
    /// End of round stat display.
    /// </summary>
    public sealed class GameEnd : SBMBehaviour, IInitialize
    {
        #region Params

        /// <summary>
        /// Animator parameter hashes, computed once and shared by all instances.
        /// </summary>
        private static int AlphaParam = Animator.StringToHash("Alpha");
        private static int VictoryParam = Animator.StringToHash("Victory");
        private static int DefeatParam = Animator.StringToHash("Defeat");
        private static int DrawParam = Animator.StringToHash("Draw");

        #endregion
        
        #region Injected

        private GameStateChangedSignal _gameStateChanged;
        private GameEndCompletedSignal _gameEndCompletedSignal;
        private GameModeFacade _gameModeFacade;
        private IZalbenexClientService _clientService;
        private IAudioService _audioService;
        private SetScoreDisplaySignal _setScoreDisplaySignal;

        #endregion

        #region Serialized Fields

        /// <summary>
        /// These and the injected services must all be set, or the handler at GameOver does
        /// nothing.
        /// </summary>
        [SerializeField] private GameObject _endOfRound;
        [SerializeField] private Animator _animator;
        [SerializeField] private TMP_Text _friendlyScore;
        [SerializeField] private TMP_Text _enemyScore;
        [SerializeField] private TMP_Text _modeText;
        [SerializeField] private TMP_Text _resultText;
        [SerializeField] private AudioEvent _victoryAudio;
        [SerializeField] private AudioEvent _victoryVOAudio;
        [SerializeField] private AudioEvent _defeatAudio;
        [SerializeField] private AudioEvent _defeatVOAudio;
        [SerializeField] private AudioEvent _drawAudio;
        [SerializeField] private AudioEvent _drawVOAudio;

        #endregion

        /// <summary>
        /// Result strings written to _resultText.
        /// </summary>
        private const string Victory = "VICTORY";
        private const string Defeat = "DEFEAT";
        private const string Draw = "DRAW";
        /// <summary>
        /// Seconds waited after the result shows before Complete runs.
        /// </summary>
        private const float AnimationTime = 3f;

        // Outside team modes: the local player's score and the best other's, as the round bar shows them
        private int _playerScore;
        /// <summary>
        /// Both start at 0, and the last values received before GameOver are the ones displayed.
        /// </summary>
        private int _bestOtherScore;

        /// <summary>
        /// _gameStateChanged.
        /// </summary>
        [Inject] public GameStateChangedSignal GameStateChangedSignal { set => _gameStateChanged = value; }

        /// <summary>
        /// _gameEndCompletedSignal.
        /// </summary>
        [Inject] public GameEndCompletedSignal GameEndCompletedSignal { set => _gameEndCompletedSignal = value; }

        /// <summary>
        /// _gameModeFacade.
        /// </summary>
        [Inject] public GameModeFacade GameModeFacade { set => _gameModeFacade = value; }

        /// <summary>
        /// _clientService.
        /// </summary>
        [Inject] public IZalbenexClientService ZalbenexClientService { set => _clientService = value; }

        /// <summary>
        /// _audioService.
        /// </summary>
        [Inject] public IAudioService AudioService { set => _audioService = value; }

        /// <summary>
        /// _setScoreDisplaySignal.
        /// </summary>
        [Inject] public SetScoreDisplaySignal SetScoreDisplaySignal { set => _setScoreDisplaySignal = value; }

        /// <summary>
        /// Init.
        /// </summary>
        public void Initialize()
        {
            // Missing signals are skipped without logging, which leaves the panel unsubscribed.
            if (_gameStateChanged != null) _gameStateChanged.Event += OnGameStateChanged;
            if (_setScoreDisplaySignal != null) _setScoreDisplaySignal.Event += OnSetScoreDisplay;
        }

        /// <summary>
        /// Destroy life cycle event handler.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_gameStateChanged != null) _gameStateChanged.Event -= OnGameStateChanged;
            if (_setScoreDisplaySignal != null) _setScoreDisplaySignal.Event -= OnSetScoreDisplay;
        }

        /// <summary>
        /// Only caches the values; the panel reads them at GameOver.
        /// </summary>
        private void OnSetScoreDisplay(int playerScore, int bestOtherScore)
        {
            _playerScore = playerScore;
            _bestOtherScore = bestOtherScore;
        }

        /// <summary>
        /// Changes the statistics that are shown and uses the animators for entrance and exit.
        /// </summary>
        /// <param name="state"></param>
        private void OnGameStateChanged(GameState state)
        {
            // If any reference is missing, GameOver is ignored entirely and GameEndCompletedSignal
            // is not fired either.
            if (_gameModeFacade != null && _endOfRound != null && _animator != null && _resultText != null && _audioService != null && _friendlyScore != null && _enemyScore != null && _clientService != null)
            {
                if (state == GameState.GameOver)
                {
                    BasePlayerController localPlayer = _clientService.LocalPlayer;

                    // Spectators get no result display and go straight to Complete.
                    if (localPlayer != null && localPlayer.Team != GameTeam.Spectator)
                    {
                        // True when the local player is on Team1. It picks which team total counts
                        // as friendly and drives the Alpha animator bool.
                        bool friendlyRed = localPlayer.CompareTeam(GameTeam.Team1);
                        // If GameInstance or GameMode is null, the expression yields null, and
                        // null != false is true, so the round counts as team based.
                        bool teamBased = _clientService.GameInstance?.GameMode?.IsTeamBased != false;
                        // In a team mode with the player on Team2, team totals of 12 and 15 give a
                        // friendly score of 15 and an enemy score of 12, which is a victory.
                        int friendlyScore = !teamBased ? _playerScore : friendlyRed ? _gameModeFacade.TeamOneScore : _gameModeFacade.TeamTwoScore;
                        int enemyScore = !teamBased ? _bestOtherScore : friendlyRed ? _gameModeFacade.TeamTwoScore : _gameModeFacade.TeamOneScore;

                        _friendlyScore.text = LUTUtility.GetIntStringFromLUT(friendlyScore);
                        _enemyScore.text = LUTUtility.GetIntStringFromLUT(enemyScore);
                        _endOfRound.SetActive(true);
                        _animator.SetBool(AlphaParam, friendlyRed);
                        
                        // Equal scores, including 0-0, count as a draw and are checked before
                        // victory.
                        if (friendlyScore == enemyScore)
                        {
                            _animator.SetTrigger(DrawParam);
                            _resultText.text = Draw;
                            
                            if (_drawAudio != null)
                                _audioService.Play(_drawAudio);
                            
                            if (_drawVOAudio != null)
                                _audioService.Play(_drawVOAudio);
                        }
                        else if (friendlyScore > enemyScore)
                        {
                            _animator.SetTrigger(VictoryParam);
                            _resultText.text = Victory;

                            if (_victoryAudio != null)
                                _audioService.Play(_victoryAudio);

                            if (_victoryVOAudio != null)
                                _audioService.Play(_victoryVOAudio);
                        }
                        else
                        {
                            _animator.SetTrigger(DefeatParam);
                            _resultText.text = Defeat;
                            
                            if (_defeatAudio != null)
                                _audioService.Play(_defeatAudio);
                            
                            if (_defeatVOAudio != null)
                                _audioService.Play(_defeatVOAudio);
                        }
                    }
                    else
                    {
                        // Completes immediately, with no animation and no wait.
                        Complete();
                        return;
                    }

                    // Runs on this behaviour, so Complete fires only if the object stays active
                    // for the whole wait.
                    StartCoroutine(CompleteAfterAnimation());
                }
            }
        }

        /// <summary>
        /// Allow the end of game animation to play before loading the next scene.
        /// </summary>
        private IEnumerator CompleteAfterAnimation()
        {
            var timer = 0f;

            // Time.deltaTime is scaled time, so the wait stretches if the time scale is lowered.
            while (timer < AnimationTime)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            Complete();
        }

        /// <summary>
        /// Signal to change the scene or activate waiting room.
        /// </summary>
        private void Complete()
        {
            // Hides the panel before firing the signal, so listeners react after it is hidden.
            if (_endOfRound != null)
                _endOfRound.SetActive(false);

            _gameEndCompletedSignal?.Fire();
        }
    }
}
