/*
 * Plays voice cues when a team's score changes. As the highest score seen nears the mode's goal
 * limit it plays a countdown cue, and relative to the local player's team it plays a lead taken,
 * lost or tied cue. Dependencies arrive by property injection, so Initialize must run after
 * injection to subscribe OnTeamScoreChanged to the score signal, and OnDestroy unsubscribes it.
 * _highestScore and _previousWinner carry over from one score event to the next and decide whether
 * a cue repeats.
 */
using Source.Core.ZalbenexClientService;
using SBM;
using SBM.DependencyInjection;
using Source.Core.Audio;
using UnityEngine;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    /// <summary>
    /// Runs VO for specific scores and annoncements based on meeting score goals and who's winning.
    /// </summary>
    public sealed class KillAnnouncer : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// The three countdown clips are null-checked before playing, so leaving one unset silences
        /// only that cue.
        /// </summary>
        [SerializeField] private AudioEvent _oneKillRemainingAudio;
        [SerializeField] private AudioEvent _twoKillsRemainingAudio;
        [SerializeField] private AudioEvent _threeKillsRemainingAudio;
        [SerializeField] private AudioEvent _leadTakenAudio;
        [SerializeField] private AudioEvent _leadTiedAudio;
        [SerializeField] private AudioEvent _leadLostAudio;

        private IAudioService _audioService;
        private IZalbenexClientService _clientService;
        private TeamScoreChangedSignal _teamScoreChangedSignal;
        
        /// <summary>
        /// The highest score passed in by any team so far, starting at 0. A countdown cue can fire
        /// only when a score rises above it, so a repeated or lower score never replays a cue.
        /// </summary>
        private int _highestScore;
        /// <summary>
        /// Tie cues play only in modes whose goal limit is at most this value.
        /// </summary>
        private const int GoalLimitToAnnounceTies = 10;
        /// <summary>
        /// The team that led at the last update with a clear leader. A lead cue plays only when the
        /// new leader differs from it.
        /// </summary>
        private NorviRio.Core.GameTeam _previousWinner;

        /// <summary>
        /// _clientService.
        /// </summary>
        [Inject] public IZalbenexClientService ZalbenexClientService { set => _clientService = value; }

        /// <summary>
        /// _audioService.
        /// </summary>
        [Inject] public IAudioService AudioService { set => _audioService = value; }

        /// <summary>
        /// _teamScoreChangedSignal.
        /// </summary>
        [Inject] public TeamScoreChangedSignal TeamScoreChangedSignal { set => _teamScoreChangedSignal = value; }

        /// <summary>
        /// Init.
        /// </summary>
        public void Initialize()
        {
            if (_audioService == null)
                LogError("_audioService is null!");

            if (_clientService == null)
                LogError("_clientService is null!");

            // Subscribing here, after injection, is what connects this behaviour to score updates.
            if (_teamScoreChangedSignal != null) _teamScoreChangedSignal.Register(OnTeamScoreChanged);
            else LogError("_clientService is null!");
        }

        /// <summary>
        /// Destroy life cycle event handler.
        /// </summary>
        protected override void OnDestroy()
        {
            // Unregisters so the signal keeps no handler on a destroyed behaviour.
            if (_teamScoreChangedSignal != null) _teamScoreChangedSignal.UnRegister(OnTeamScoreChanged);

            _audioService = null;
            _clientService = null;
        }

        /// <summary>
        /// Handles events that should only fire upon killing a player.
        /// </summary>
        private void OnTeamScoreChanged(NorviRio.Core.GameTeam team, int score)
        {
            if (_clientService != null)
            {
                // With a goal limit of 25, the three, two and one remaining cues fire at scores of
                // 22, 23 and 24.
                int goalLimit = _clientService.GameInstance.GameMode.ModeInfo.GoalLimit;

                //Limiting these announcements to kills
                if (score > _highestScore)
                {
                    _highestScore = score;

                    // The else-if chain plays at most one countdown cue per event.
                    if (_threeKillsRemainingAudio != null && score == goalLimit - 3)
                    {
                        _audioService.Play(_threeKillsRemainingAudio);
                    }
                    else if (_twoKillsRemainingAudio != null && score == goalLimit - 2)
                    {
                        _audioService.Play(_twoKillsRemainingAudio);
                    }
                    else if (_oneKillRemainingAudio != null && score == goalLimit - 1)
                    {
                        _audioService.Play(_oneKillRemainingAudio);
                    }
                }

                // Lead cues need a local player, because its team decides between taken and lost.
                if (_clientService.LocalPlayer != null)
                {
                    // Both team totals are read from the game mode, not from the event's score, so
                    // the lead is judged on the full standings.
                    int team1Score = _clientService.GameInstance.GameMode.Team1Score;
                    int team2Score = _clientService.GameInstance.GameMode.Team2Score;

                    //Don't do anything when the scores are tied at 0
                    if (team1Score == 0 && team2Score == 0)
                    {
                        return;
                    }

                    //Scores are tied
                    if (team1Score == team2Score)
                    {
                        // With a limit of 10 a 3-3 tie plays the cue, but with a limit of 25 it
                        // stays silent. The return leaves _previousWinner unchanged. If Team1 led,
                        // the scores tied, and Team1 then moved ahead again, the leader matches
                        // _previousWinner and no lead cue plays.
                        if (goalLimit <= GoalLimitToAnnounceTies)
                        {
                            _audioService.Play(_leadTiedAudio);
                        }

                        return;
                    }

                    //One team is in the lead
                    var currentWinningTeam = team1Score > team2Score 
                        ? NorviRio.Core.GameTeam.Team1 
                        : NorviRio.Core.GameTeam.Team2;

                    //Need to announce lead changed when leader changes
                    if (currentWinningTeam != _previousWinner)
                    {
                        // The cue is chosen by whether the local player is on the new leading
                        // team.
                        if (_clientService.LocalPlayer.CompareTeam(currentWinningTeam))
                        {
                            _audioService.Play(_leadTakenAudio);
                        }
                        else
                        {
                            _audioService.Play(_leadLostAudio);
                        }  
                    }

                    // Stored on every update that has a leader, so the next update compares
                    // against the latest leader.
                    _previousWinner = currentWinningTeam;
                }   
            }  
        }
    }
}
