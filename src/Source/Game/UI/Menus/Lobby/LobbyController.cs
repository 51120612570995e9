/*
 * Builds the post-match lobby screen once, when the container calls Initialize. It logs every
 * missing dependency, then stops unless the client is connected. Otherwise it fills the scoreboard
 * from the match stats and builds a LobbySummaryData for the career summary view. Mode name, icon
 * and map come from the client's current game instance. Round figures, previous averages and
 * previous bests come from RoundEndStats, while current career averages and gold come from the
 * cached player profile. Gold earned is the profile's gold minus the gold recorded before the
 * round, so it only shows earnings if the profile already holds post-round gold.
 */
using Source.Core.ZalbenexClientService;
using Source.Core.Caches;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Gameplay;
using Source.Game.UI.Scoreboard;
using SBM.DependencyInjection;
using SBM.Logging;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby
{
    /// <summary>
    /// Links all parts of the result screen to the result screen view
    /// </summary>
    public class LobbyController : IInitialize
    {
        //constants
        private const string Victory = "VICTORY";
        private const string Defeat = "DEFEAT";
        private const string Draw = "DRAW";

        //view
        private ISBMLog _logger;
        private ScoreboardView _scoreboardView;
        private LobbyCareerSummaryView _lobbyCareerSummaryView;
        private MatchStats _matchStats;
        private RoundEndStats _roundStats;
        private IZalbenexClientService _clientService;
        private IGameModeSpriteAtlas _gameModeAtlas;
        private IPlayerCache _playerCache;

        /// <summary>
        /// Stores the injected collaborators exactly as given; nothing is checked here, so null
        /// dependencies are only reported later, by Initialize.
        /// </summary>
        public LobbyController(ISBMLog logger,
                               ScoreboardView scoreboardView,
                               LobbyCareerSummaryView lobbyCareerSummaryView,
                               MatchStats matchData,
                               RoundEndStats roundStats,
                               IZalbenexClientService clientService,
                               IGameModeSpriteAtlas gameModeAtlas,
                               IPlayerCache playerCache)
        {
            _logger = logger;
            _scoreboardView = scoreboardView;
            _lobbyCareerSummaryView = lobbyCareerSummaryView;
            _matchStats = matchData;
            _roundStats = roundStats;
            _clientService = clientService;
            _gameModeAtlas = gameModeAtlas;
            _playerCache = playerCache;
        }

        /// <summary>
        /// Null dependencies are logged rather than thrown, so the screen still populates whichever
        /// views have their inputs.
        /// </summary>
        public void Initialize()
        {
            if (_scoreboardView == null)
            {
                _logger.LogError($"{nameof(_scoreboardView)} is null!");
            }

            if (_lobbyCareerSummaryView == null)
            {
                _logger.LogError($"{nameof(_lobbyCareerSummaryView)} is null!");
            }

            if (_matchStats == null)
            {
                _logger.LogError($"{nameof(_matchStats)} is null!");
            }

            if (_roundStats == null)
            {
                _logger.LogError($"{nameof(_roundStats)} is null!");
            }

            if (_clientService == null)
            {
                _logger.LogError($"{nameof(_clientService)} is null!");
            }

            if(_gameModeAtlas == null)
            {
                _logger.LogError($"{nameof(_gameModeAtlas)} is null!");
            }

            if(_playerCache == null)
            {
                _logger.LogError($"{nameof(_playerCache)} is null!");
            }

            // Nothing is populated while the client is disconnected, though the null checks above
            // have already logged.
            if (_clientService == null || !_clientService.Connected)
            {
                return;
            }

            // These stay null when the game instance, its mode or its map is missing, and are then
            // passed to the summary as null.
            Sprite modeIcon = null;
            string modeName = null;
            string mapName = null;

            if (_clientService != null && _clientService.GameInstance != null && _clientService.GameInstance.GameMode != null && _clientService.GameInstance.Map != null)
            {
                var gameMode = _clientService.GameInstance.GameMode; //get the currently selected game mode
                // The mode name is upper-cased for display, e.g. a mode named "Deathmatch" shows
                // as "DEATHMATCH"; the map name keeps its case.
                modeName = gameMode.ModeInfo.Name.ToUpper();
                mapName = _clientService.GameInstance.Map.Name;

                modeIcon = _gameModeAtlas.GetGameModeSprite(gameMode.ModeInfo.Asset);
            }

            if (_scoreboardView != null && _matchStats != null)
            {
                _scoreboardView.Populate(_matchStats);
            }

            // The summary needs the cached profile for gold and current career averages;
            // RoundEndStats supplies everything else.
            if (_lobbyCareerSummaryView != null && _playerCache != null)
            {
                ProfileData profile = _playerCache.UserData.Profile;
                LobbySummaryData data = new LobbySummaryData();

                switch (_roundStats.RoundResult)
                {
                    case RoundResult.Won:
                        {
                            data.MatchResult = Victory;
                            break;
                        }
                    case RoundResult.Tied:
                        {
                            data.MatchResult = Draw;
                            break;
                        }
                    case RoundResult.Lost:
                        {
                            data.MatchResult = Defeat;
                            break;
                        }
                    default:
                        {
                            data.MatchResult = string.Empty;
                            break;
                        }
                }

                data.ModeIcon = modeIcon;
                data.GameMode = modeName;
                data.MapName = mapName;
                // Gold earned this round: with 1500 gold now on the profile and 1200 recorded
                // before the round, the summary shows 300.
                data.Gold = profile.Gold - _roundStats.PreviousGold;
                data.Assists = _roundStats.Assists;
                data.Deaths = _roundStats.Deaths;
                data.Accuracy = _roundStats.Accuracy;

                // With zero deaths the ratio is the raw kill count, avoiding a division by zero: 7
                // kills and 0 deaths gives 7, while 7 kills and 2 deaths gives 3.5.
                float kdr = _roundStats.Deaths == 0
                    ? _roundStats.Kills
                    : _roundStats.Kills / (float)_roundStats.Deaths;

                // Each stat carries three values: this round, the career average before the round,
                // and the career average now on the profile.
                data.Score.Round = _roundStats.Score;
                data.Kills.Round = _roundStats.Kills;
                data.KillDeathRatio.Round = kdr;
                data.Streak.Round = _roundStats.BestKillStreak;
                data.Medals.Round = _roundStats.Medals;

                data.Score.PreviousCareer = _roundStats.PreviousAverageScore;
                data.Kills.PreviousCareer = _roundStats.PreviousAverageKills;
                data.KillDeathRatio.PreviousCareer = _roundStats.PreviousAverageKillDeathRatio;
                data.Streak.PreviousCareer = _roundStats.PreviousAverageKillStreak;
                data.Medals.PreviousCareer = _roundStats.PreviousAverageMedals;

                data.Score.Career = profile.AverageScore;
                data.Kills.Career = profile.AverageKills;
                data.KillDeathRatio.Career = profile.AverageKDRatio;
                data.Streak.Career = profile.AverageKillStreak;
                data.Medals.Career = profile.AverageMedals;

                // A new best needs a strict improvement, so equalling the previous best leaves
                // NewBest false. The ratio check uses the computed kdr, so a deathless round
                // compares its kill count against the previous best ratio.
                data.Score.NewBest = (_roundStats.Score > _roundStats.PreviousBestScore);
                data.Kills.NewBest = (_roundStats.Kills > _roundStats.PreviousBestKills);
                data.KillDeathRatio.NewBest = (kdr > _roundStats.PreviousBestKillDeathRatio);
                data.Streak.NewBest = (_roundStats.BestKillStreak > _roundStats.PreviousBestKillStreak);
                data.Medals.NewBest = (_roundStats.Medals > _roundStats.PreviousBestMedals);

                _lobbyCareerSummaryView.Populate(data);
            }
        }
    }
}
