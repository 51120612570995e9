/*
 * Drives the in-match scoreboard by keeping one ScoreboardPlayerBinding per spawned player, each
 * tied to a row in the content view, and by updating the header and content views from game
 * signals. Initialize seeds mode, state and zeroed team scores from the current game instance and
 * registers the handlers, and Dispose unregisters them and disposes every binding. The game mode
 * chooses a one- or two-panel layout, and the local player's team decides which panel and rows are
 * blue and which red. Score changes re-sort the rows and, outside team modes, fire the round-bar
 * signal, while state changes and spawns recompute which spectate and join buttons show.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NorviRio.Core;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.Logging;
using SBM.Utility;
using Source.Core.ZalbenexClientService;
using Source.Core.Connectivity;
using Source.Core.Settings;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Gameplay;
using Source.Game.Objects.Players.Client;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Navigation;
using UnityEngine;

namespace Source.Game.UI.Scoreboard
{
    public sealed class ScoreboardController : IInitialize, IDisposable, IDisplayable
    {
        private const string WaitingText = "WAITING";
        private const string StartingText = "STARTING";
        private const string SkirmishText = "SKIRMISH";
        private const string AlphaHeaderText = "ALPHA TEAM";
        private const string BravoHeaderText = "BRAVO TEAM";
        private const string FreeForAllHeaderText = "FREE FOR ALL";

        /// <summary>
        /// Static scratch list that is cleared and refilled on every score change, so sorting never
        /// reorders _bindings itself; the constructor replaces it with a fresh list.
        /// </summary>
        private static List<ScoreboardPlayerBinding> _tempSortedBindings;



        #region Member Variables
        ISBMLog _logger;
        IDataService _dataService;
        CustomColors _customColors;
        IBadgeAtlas _badgeAtlas;
        IRankAtlas _rankAtlas;
        IGameModeSpriteAtlas _gameModeAtlas;
        BuildSettings _buildSettings;
        IZalbenexClientService _zalbenexClientService;

        PlayerCreatedSignal _basePlayerCreatedSignal;
        PlayerDestroyedSignal _basePlayerDestroyedSignal;
        GameTimerChangedSignal _timerChangedSignal;
        TeamScoreChangedSignal _teamScoreChangedSignal;
        GameStateChangedSignal _gameStateChangedSignal;
        GameModeChangedSignal _gameModeChangedSignal;
        GameEndCompletedSignal _gameEndCompletedSignal;
        NavigationBarSignal _navigationSignal;

        ScoreboardHeaderView _headerView;
        ScoreboardView _contentView;

        /// <summary>
        /// One binding per live player facade, added on spawn and removed on despawn; FindBinding
        /// matches entries by reference.
        /// </summary>
        List<ScoreboardPlayerBinding> _bindings;

        /// <summary>
        /// Last state received; it decides whether bindings refresh stats, whether timer ticks
        /// reach the header, and which buttons show.
        /// </summary>
        GameState _gameState;
        /// <summary>
        /// Set from the mode in ChangeGameMode; in free-for-all, team scores are ignored and the
        /// round bar is driven by kill scores instead.
        /// </summary>
        bool _isTeamBased;
        /// <summary>
        /// Team of the player whose facade IsOwner; every colour choice is made relative to it.
        /// </summary>
        GameTeam _localPlayerTeam;
        MatchStats _matchStats;
        #endregion Member Variables

        IComparer<ScoreboardPlayerBinding> _scoreBoardComparer;
        ApplicationReloadSignal _applicationReloadSignal;

        /// <summary>
        /// Optional injected signal; when it is null the free-for-all round-bar update is skipped.
        /// </summary>
        [Inject] private Source.Game.UI.Signals.SetScoreDisplaySignal SetScoreDisplaySignal { get; set; }

        public ScoreboardController(
            ISBMLog logger, 
            IDataService dataService, 
            CustomColors customColors, 
            IBadgeAtlas badgeAtlas, 
            IRankAtlas rankAtlas,
            IGameModeSpriteAtlas gameModeAtlas,
            BuildSettings buildSettings,
            IZalbenexClientService zalbenexClientService,
            ScoreboardHeaderView headerView, 
            ScoreboardView contentView, 
            PlayerCreatedSignal basePlayerCreatedSignal, 
            PlayerDestroyedSignal basePlayerDestroyedSignal, 
            GameTimerChangedSignal timerChangeSignal, 
            TeamScoreChangedSignal teamScoreChangeSignal, 
            GameStateChangedSignal gameStateChangeSignal,
            GameModeChangedSignal gameModeChangedSignal,
            MatchStats matchStats,
            ApplicationReloadSignal applicationReloadSignal,
            GameEndCompletedSignal gameEndCompletedSignal,
            NavigationBarSignal navigationSignal)
        {
            _logger = logger;
            _dataService = dataService;
            _customColors = customColors;
            _badgeAtlas = badgeAtlas;
            _rankAtlas = rankAtlas;
            _gameModeAtlas = gameModeAtlas;
            _buildSettings = buildSettings;
            _zalbenexClientService = zalbenexClientService;

            _headerView = headerView;
            _contentView = contentView;
            _basePlayerCreatedSignal = basePlayerCreatedSignal;
            _basePlayerDestroyedSignal = basePlayerDestroyedSignal;
            _timerChangedSignal = timerChangeSignal;
            _teamScoreChangedSignal = teamScoreChangeSignal;
            _gameStateChangedSignal = gameStateChangeSignal;
            _gameModeChangedSignal = gameModeChangedSignal;
            _matchStats = matchStats;
            _applicationReloadSignal = applicationReloadSignal;
            _gameEndCompletedSignal = gameEndCompletedSignal;
            _navigationSignal = navigationSignal;

            // Sanity checks
            if (_dataService == null)
            {
                // Each missing dependency is only logged, and construction carries on, so later
                // methods guard the references they use.
                _logger.LogError($"{nameof(_dataService)} is null!");
            }

            if (_customColors == null)
            {
                _logger.LogError($"{nameof(_customColors)} is null!");
            }
            
            if (_badgeAtlas == null)
            {
                _logger.LogError($"{nameof(_badgeAtlas)} is null!");
            }

            if (_rankAtlas == null)
            {
                _logger.LogError($"{nameof(_rankAtlas)} is null!");
            }
            
            if (_gameModeAtlas == null)
            {
                _logger.LogError($"{nameof(_gameModeAtlas)} is null!");
            }

            if (_buildSettings == null)
            {
                _logger.LogError($"{nameof(_buildSettings)} is null!");
            }
            
            if (_zalbenexClientService == null)
            {
                _logger.LogError($"{nameof(_zalbenexClientService)} is null!");
            }

            if (_headerView == null)
            {
                _logger.LogError($"{nameof(_headerView)} is null!");
            }
            
            if (_contentView == null)
            {
                _logger.LogError($"{nameof(_contentView)} is null!");
            }
            
            if (_basePlayerCreatedSignal == null)
            {
                _logger.LogError($"{nameof(_basePlayerCreatedSignal)} is null!");
            }
            
            if (_basePlayerDestroyedSignal == null)
            {
                _logger.LogError($"{nameof(_basePlayerDestroyedSignal)} is null!");
            }

            if (_timerChangedSignal == null)
            {
                _logger.LogError($"{nameof(_timerChangedSignal)} is null!");
            }

            if (_teamScoreChangedSignal == null)
            {
                _logger.LogError($"{nameof(_teamScoreChangedSignal)} is null!");
            }
            
            if (_gameStateChangedSignal == null)
            {
                _logger.LogError($"{nameof(_gameStateChangedSignal)} is null!");
            }

            if (_gameModeChangedSignal == null)
            {
                _logger.LogError($"{nameof(_gameModeChangedSignal)} is null!");
            }

            if (_matchStats == null)
            {
                _logger.LogError($"{nameof(_matchStats)} is null!");
            }

            if (_applicationReloadSignal == null)
            {
                _logger.LogError($"{nameof(_applicationReloadSignal)} is null!");
            }

            if (_gameEndCompletedSignal == null)
            {
                _logger.LogError($"{nameof(_gameEndCompletedSignal)} is null!");
            }

            if (_navigationSignal == null)
            {
                _logger.LogError($"{nameof(_navigationSignal)} is null!");
            }

            _bindings = new List<ScoreboardPlayerBinding>();

            _tempSortedBindings = new List<ScoreboardPlayerBinding>();
        }

        /// <summary>
        /// False when the content view is missing, which includes after Dispose has nulled it.
        /// </summary>
        public bool Visible => _contentView != null && _contentView.gameObject.activeSelf;

        public void Initialize()
        {
            if (_dataService == null)
            {
                _logger.LogError($"_dataService was not injected!");
            }

            // Generic for all modes
            if (_zalbenexClientService != null)
            {
                if(_zalbenexClientService.GameInstance?.GameMode != null)
                {
                    // Order matters: ChangeGameMode sets _isTeamBased first, because
                    // OnTeamScoreChanged writes nothing unless the mode is team based, so the zero
                    // scores below would otherwise be dropped.
                    var mode = _zalbenexClientService.GameInstance.GameMode;

                    ChangeGameMode(mode.ModeInfo);
                    // Applies the current state as if a signal had arrived, setting the header
                    // text and the stat refresh of any existing bindings.
                    OnGameStateChanged(mode.State);
                    OnTeamScoreChanged(GameTeam.Team1, 0);
                    OnTeamScoreChanged(GameTeam.Team2, 0);
                }
            }
            else
            {
                _logger.LogError($"_zalbenexClientService was not injected!");
            }

            if (_customColors == null)
            {
                _logger.LogError($"_customColors was not injected!");
            }

            if (_badgeAtlas == null)
            {
                _logger.LogError($"_badgeAtlas was not injected!");
            }

            if (_gameModeAtlas == null)
            {
                _logger.LogError($"_gameModeAtlas was not injected!");
            }


            if (_headerView == null)
            {
                _logger.LogError($"_headerView was not injected!");
            }

            if (_contentView == null)
            {
                _logger.LogError($"_contentView was not injected!");
            }



            if (_basePlayerCreatedSignal != null)
            {
                _basePlayerCreatedSignal.Register(OnBasePlayerCreated);
            }
            else
            {
                _logger.LogError($"_basePlayerCreatedSignal was not injected!");
            }


            if (_basePlayerDestroyedSignal != null)
            {
                _basePlayerDestroyedSignal.Register(OnBasePlayerDestroyed);
            }
            else
            {
                _logger.LogError($"_basePlayerDestroyedSignal was not injected!");
            }

            if (_timerChangedSignal != null)
            {
                _timerChangedSignal.Register(OnTimerChanged);
            }
            else
            {
                _logger.LogError($"_timerChangedSignal not injected!");
            }
            
            if (_teamScoreChangedSignal != null)
            {
                _teamScoreChangedSignal.Register(OnTeamScoreChanged);
            }
            else
            {
                _logger.LogError($"_teamScoreChangedSignal not injected!");
            }
            
            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.Register(OnGameStateChanged);
            }
            else
            {
                _logger.LogError($"_gameStateChangedSignal not injected!");
            }

            if (_gameModeChangedSignal != null)
            {
                _gameModeChangedSignal.Register(OnGameModeChanged);
            }
            else
            {
                _logger.LogError($"_gameModeChangedSignal not injected!");
            }

            if (_applicationReloadSignal != null)
            {
                _applicationReloadSignal.Register(OnApplicationReloaded);
            }
            else
            {
                _logger.LogError($"_applicationReloadSignal not injected!");
            }


            if (_gameEndCompletedSignal != null)
            {
                _gameEndCompletedSignal.Register(OnGameCompleted);
            }
            else
            {
                _logger.LogError($"_gameEndCompletedSignal was not injected!");
            }

            // Defaults to Team1 until the owner's facade spawns and OnBasePlayerCreated records
            // its real team.
            _localPlayerTeam = GameTeam.Team1;

            if (_matchStats != null)
            {
                _matchStats.Clear();
            }

            // Created last, so Initialize must run before any score change, because
            // OnPlayerScoreChanged sorts with this comparer.
            _scoreBoardComparer = Comparer<ScoreboardPlayerBinding>.Create(ComparePlayers);
        }

        public void Dispose()
        {
            if (_basePlayerCreatedSignal != null)
            {
                _basePlayerCreatedSignal.UnRegister(OnBasePlayerCreated);
            }

            if (_basePlayerDestroyedSignal != null)
            {
                _basePlayerDestroyedSignal.UnRegister(OnBasePlayerDestroyed);
            }

            if(_timerChangedSignal != null)
            {
                _timerChangedSignal.UnRegister(OnTimerChanged);
            }

            if (_teamScoreChangedSignal != null)
            {
                _teamScoreChangedSignal.UnRegister(OnTeamScoreChanged);
            }

            if (_gameStateChangedSignal != null)
            {
                _gameStateChangedSignal.UnRegister(OnGameStateChanged);
            }
            
            if (_gameModeChangedSignal != null)
            {
                _gameModeChangedSignal.UnRegister(OnGameModeChanged);
            }

            if (_applicationReloadSignal != null)
            {
                _applicationReloadSignal.UnRegister(OnApplicationReloaded);
            }

            if (_gameEndCompletedSignal != null)
            {
                _gameEndCompletedSignal.UnRegister(OnGameCompleted);
            }
            
            // Bindings are unsubscribed before disposal so a late score event cannot reach this
            // controller while the list is being torn down.
            for (int i = 0; i < _bindings.Count; i++)
            {
                _bindings[i].ScoreChanged -= OnPlayerScoreChanged;
                _bindings[i].Dispose();   
            }
            
            _bindings.Clear();

            _logger = null;
            _dataService = null;
            _customColors = null;
            _badgeAtlas = null;
            _rankAtlas = null;
            _gameModeAtlas = null;
            _buildSettings = null;
            _zalbenexClientService = null;

            _headerView = null;
            _contentView = null;
            _basePlayerCreatedSignal = null;
            _basePlayerDestroyedSignal = null;
            _timerChangedSignal = null;
            _teamScoreChangedSignal = null;
            _gameStateChangedSignal = null;
            _gameModeChangedSignal = null;
            _scoreBoardComparer = null;
            _gameEndCompletedSignal = null;
        }


        /// <summary>
        /// Shows the content view by default; it does nothing once the view is missing or disposed.
        /// </summary>
        public void Display(bool show = true)
        {
            if (_contentView == null)
            {
                return;
            }
            
            _contentView.gameObject.SetActive(show);
        }
        #region Private Methods
        private void ChangeGameMode(GameMode mode)
        {
            // Returns without changing anything when no map is loaded, because the header needs
            // the map name.
            if (mode == null || _contentView == null || _zalbenexClientService?.GameInstance?.Map == null)
            {
                return;
            }
            _isTeamBased = mode.IsTeamBased;

            var instance = _zalbenexClientService.GameInstance;

            // Header
            string modeName = mode.Name.ToUpper();
            string mapName = instance.Map.Name;
            Sprite modeIcon = _gameModeAtlas.GetGameModeSprite(mode.Asset);
            if (_headerView != null)
            {
                _headerView.SetGameMode(modeName, modeIcon, mapName);
            }

            // Content
            ScoreboardViewLayout layout = _isTeamBased ? ScoreboardViewLayout.TwoPanel : ScoreboardViewLayout.OnePanel;
            _contentView.SetLayout(layout);
            
            // Button activenesses
            UpdateButtonActivenesses();
            
            // Colors
            RefreshColors();
        }

        private void RefreshColors()
        {
            // Free-for-all has only panel 0, titled light grey.
            if (!_isTeamBased)
            {
                _contentView.SetTitleScoreColor(_customColors.LightGrey, 0);
            }
            else
            {
                // The local team's panel is titled blue and the other red; for example, a local
                // index of 0 gives blue to panel 0 and red to panel 1.
                int localListIndex = ScoreboardUtils.GetScoreboardListIndex(_localPlayerTeam);
                _contentView.SetTitleScoreColor(_customColors.BlueNames, localListIndex);
                _contentView.SetTitleScoreColor(_customColors.RedNames, localListIndex == 0 ? 1 : 0);
            }

            for (int i = 0; i < _bindings.Count; i++)
            {
                if (_bindings[i].Player != null)
                {
                    // Each row is recoloured because a row's colour depends on the local team,
                    // which may have just changed.
                    ScoreboardUtils.SetTeamColor(_customColors, _bindings[i].View, _isTeamBased, _bindings[i].Player.Team, _localPlayerTeam);
                }
            }
        }

        // Descending order
        static int ComparePlayers(ScoreboardPlayerBinding bindingA, ScoreboardPlayerBinding bindingB)
        {
            // Returns B minus A so higher scores come first; for scores A=10 and B=4 the result is
            // -6, placing A ahead.
            return bindingB.Score - bindingA.Score;
        }

        /// <summary>
        /// Linear search by reference; returns null when the facade has no binding.
        /// </summary>
        private ScoreboardPlayerBinding FindBinding(PlayerFacade facade)
        {
            ScoreboardPlayerBinding binding = null;
            for (int i = 0; i < _bindings.Count; i++)
            {
                if (_bindings[i].Player == facade)
                {
                    binding = _bindings[i];
                    break;
                }
            }
            return binding;
        }
        #endregion Private Methods

        #region Base Callbacks
        /// <summary>
        /// Unknown counts toward Team1, and Team3, Team4 and null players are skipped; for teams
        /// [Team1, Unknown, Team2, Team3] the result is team1Count 2 and team2Count 1.
        /// </summary>
        private void GetTeamCounts(out int team1Count, out int team2Count)
        {
            team1Count = 0;
            team2Count = 0;

            for (int i = _bindings.Count, j = 0; j < i; j++)
            {
                var player = _bindings[j]?.Player;
                if (player == null)
                {
                    continue;
                }
                switch (player.Team)
                {
                    case GameTeam.Unknown:
                    case GameTeam.Team1:
                        ++team1Count;
                        break;
                    case GameTeam.Team2:
                        ++team2Count;
                        break;
                    case GameTeam.Team3:
                    case GameTeam.Team4:
                    default:
                        break;
                }
            }
        }

        private void UpdateButtonActivenesses()
        {
            if (_zalbenexClientService?.GameInstance == null || _contentView == null)
            {
                return;
            }

            // Skirmish and Starting count as joinable progress states here, in addition to
            // whatever IsInProgress covers.
            bool isMatchProgressState = _gameState == GameState.Skirmish || 
                _gameState == GameState.Starting;

            // Spectate Button
            bool isCustomGame = _zalbenexClientService.GameInstance.IsCustom;
            bool allowSpecate = _zalbenexClientService.GameInstance.AllowSpectatorsPastSkirmish;
            bool isRejoining = _zalbenexClientService.IsRejoining;
            bool isPlayerSpawned = false;
            // The local player counts as spawned once any binding's facade IsOwner.
            for (int i = _bindings.Count, j = 0; j < i; j++)
            {
                if (_bindings[j].Player.IsOwner)
                {
                    isPlayerSpawned = true;
                    break;
                }
            }
            // Spectating needs a custom game with the local player spawned, not yet game over, and
            // either a progress state or the instance allowing spectators past skirmish.
            _contentView.SetSpectateButtonActive(isCustomGame && 
                isPlayerSpawned && 
                _gameState != GameState.GameOver && 
                (isMatchProgressState || allowSpecate));

            // Join Buttons
            bool isJoinButtonsActive = !isPlayerSpawned && 
                isCustomGame && 
                (isRejoining || isMatchProgressState);

            if(!isJoinButtonsActive)
            {
                _contentView.SetJoinButtonsActive(false, false);
            }
            else
            {
                bool team1Available = true;
                bool team2Available = true;
                // A rejoining player may only return to the team in RejoinTeam, so the opposite
                // team's button is disabled; if neither Team1 nor Team2 is flagged, both remain
                // open.
                if(isRejoining)
                {
                    var team = _zalbenexClientService.RejoinTeam;
                    if(team.HasFlag(GameTeam.Team1))
                    {
                        team2Available = false;
                    }
                    else if(team.HasFlag(GameTeam.Team2))
                    {
                        team1Available = false;
                    }
                }

                GetTeamCounts(out int team1Count, out int team2Count);

                // MaxPlayers is halved in team modes; for example, with 10 players a team holding
                // 5 bindings turns its button off.
                int maxPlayersPerTeam = _zalbenexClientService.MaxPlayers;
                if (_isTeamBased)
                {
                    maxPlayersPerTeam /= 2;
                }

                team1Available &= team1Count < maxPlayersPerTeam;
                team2Available &= team2Count < maxPlayersPerTeam;

                // Disable buttons when full.
                _contentView.SetJoinButtonsActive(team1Available, team2Available);
            }
        }
        #endregion Base Callbacks

        #region Game Callbacks
        /// <summary>
        /// Ticks outside an in-progress state are ignored, so the STARTING, SKIRMISH or WAITING
        /// text set on state change stays visible.
        /// </summary>
        private void OnTimerChanged(double seconds)
        {
            bool isInProgress = _gameState.IsInProgress();
            if (_headerView != null && isInProgress)
            {
                _headerView.SetTimer(seconds);
            }
        }

        /// <summary>
        /// Only Team1 and Team2 have panels; the score is written as a bracketed number into that
        /// team's list index, and nothing happens in free-for-all.
        /// </summary>
        private void OnTeamScoreChanged(GameTeam team, int score)
        {
            if (_contentView != null && _isTeamBased)
            {
                if(team == GameTeam.Team1 || team == GameTeam.Team2)
                {
                    _contentView.SetScore($"[{score.GetIntStringFromLUT()}]", ScoreboardUtils.GetScoreboardListIndex(team));
                }
                else
                {
                    _logger.LogError($"Scoreboard cannot handle more than 2 teams.");
                }
            }
        }

        private void OnGameStateChanged(GameState state)
        {
            _gameState = state;
            bool isInProgress = _gameState.IsInProgress();

            // In-progress states turn on live stat refresh for every row, while Skirmish and
            // Starting wipe stats and stop refresh so the warm-up does not carry into the match.
            if (isInProgress)
            {
                for (int i = 0; i < _bindings.Count; i++)
                {
                    _bindings[i].SetStatRefresh(true);
                }
            }
            else if (state == GameState.Skirmish || state == GameState.Starting)
            {
                for (int i = 0; i < _bindings.Count; i++)
                {
                    _bindings[i].ClearStats();
                    _bindings[i].SetStatRefresh(false);
                }
            }

            // In-progress states leave the header to OnTimerChanged; GameOver changes no text and
            // instead fires the GameBack navigation, but only when the scoreboard is showing.
            if (_headerView != null)
            {
                if (state == GameState.Starting)
                {
                    _headerView.SetTimer(StartingText);
                }
                else if (state == GameState.Skirmish)
                {
                    _headerView.SetTimer(SkirmishText);
                }
                else if(state == GameState.GameOver)
                {
                    if(Visible)
                    {
                        _navigationSignal.Fire(NavigationEventType.GameBack);
                    }
                }
                else if (!state.IsInProgress())
                {
                    _headerView.SetTimer(WaitingText);
                }
            }

            UpdateButtonActivenesses();
        }

        /// <summary>
        /// Copies the content view's final stats into _matchStats, shows the round-over screens,
        /// passing whether there is no local player, and forces the scoreboard visible.
        /// </summary>
        private void OnGameCompleted()
        {
            if (_matchStats != null && _contentView != null)
            {
                _contentView.Extract(_matchStats);
            }

            _contentView.ShowRoundOver(_zalbenexClientService.LocalPlayer == null);
            _headerView.ShowRoundOver();
            Display(true);
        }

        /// <summary>
        /// The ID is resolved through the data service; an unknown ID leaves the current mode in
        /// place.
        /// </summary>
        private void OnGameModeChanged(int modeID)
        {
            if(_zalbenexClientService != null && _zalbenexClientService.GameInstance != null)
            {
                var mode = _dataService.GetGameMode(modeID);
                if(mode != null)
                {
                    ChangeGameMode(mode);
                }
            }
        }
        #endregion Game Callbacks

        #region Socket
        private void OnBasePlayerCreated(PlayerFacade facade)
        {
            if(facade == null)
            {
                _logger.LogError($"{nameof(OnBasePlayerCreated)} called with null {nameof(facade)}");
                return;
            }

            var binding = FindBinding(facade);

            // Create view and binding if it doesn't already exist
            if(binding == null)
            {
                // The new row is placed in the list that matches the facade's team.
                var view = _contentView.AddElement(ScoreboardUtils.GetScoreboardListIndex(facade.Team));
                // Both feature flags fall back to false when no build settings were injected.
                bool endRoundRewards = _buildSettings != null && _buildSettings.FeatureSettings.EndRoundRewards;
                bool clan = _buildSettings != null && _buildSettings.FeatureSettings.Clan;
                var make = new ScoreboardPlayerBinding(facade, view, endRoundRewards, clan);
                // Matches the refresh of existing rows, so a player spawning mid-match gets live
                // stats at once.
                make.SetStatRefresh(_gameState.IsInProgress());
                make.TeamChanged += OnTeamChanged;
                _bindings.Add(make);

                // Local config
                if(facade.IsOwner)
                {
                    _localPlayerTeam = facade.Team;
                    view.TextColor = _customColors.YellowName;
                    RefreshColors();
                }
                else
                {
                    view.TextColor = _customColors.White;
                    ScoreboardUtils.SetTeamColor(_customColors, view, _isTeamBased, facade.Team, _localPlayerTeam);
                }

                // Subscribed after the binding is configured and listed, so the first score event
                // sorts a list that already includes it.
                make.ScoreChanged += OnPlayerScoreChanged;
            }
            else
            {
                _logger.LogError($"Player was spawned but the scoreboard binding already exists: {facade.Entity.PlayerID}");
            }

            // A spawn can change both the local-player-spawned check and the team counts that gate
            // the buttons.
            UpdateButtonActivenesses();
        }

        private void OnBasePlayerDestroyed(PlayerFacade facade)
        {
            if(facade == null)
            {
                _logger.LogError($"{nameof(OnBasePlayerDestroyed)} called with null {nameof(facade)}");
                return;
            }

            var binding = FindBinding(facade);

            // Get the binding and remove it and its view
            if(binding != null)
            {
                // Teardown order: unsubscribe, remove the row, dispose, then drop from the list,
                // so the refresh below sees only remaining players.
                binding.ScoreChanged -= OnPlayerScoreChanged;

                if(_contentView != null)
                {
                    _contentView.RemoveElement(binding.View);
                } 

                binding.Dispose();
                _bindings.Remove(binding);

                // The round bar no longer counts the player who left
                OnPlayerScoreChanged(binding, 0);
            }
            else
            {
                _logger.LogError($"Player was despawned but there was no binding: {facade.Entity.PlayerID}");
            }
            
            UpdateButtonActivenesses();
        }

        /// <summary>
        /// Rebuilds the row order from current scores; the passed binding and score are not read,
        /// which lets the despawn path call it with a removed binding and 0.
        /// </summary>
        private void OnPlayerScoreChanged(ScoreboardPlayerBinding binding, int score)
        {
            if (_contentView == null)
            {
                return;
            }

            _tempSortedBindings.Clear();
            _tempSortedBindings.AddRange(_bindings);
            _tempSortedBindings.Sort(_scoreBoardComparer);

            // Each view is passed int.MaxValue in descending score order, so views are
            // repositioned highest score first.
            for (int i = 0; i < _tempSortedBindings.Count; i++)
            {
                ScoreboardView.SetElementIndex(_tempSortedBindings[i].View, int.MaxValue);
            }

            // Outside team modes the round bar shows the local player's score against the best other's (the goal's kill score)
            if (!_isTeamBased)
            {
                // With no owner facade, localScore stays 0; for an owner with 7 kills and others
                // with 3 and 9, the signal receives 7 and 9.
                int localScore = 0, bestScore = 0;
                for (int i = 0; i < _bindings.Count; i++)
                {
                    PlayerFacade player = _bindings[i].Player;
                    if (player.IsOwner)
                    {
                        localScore = player.KillScore;
                    }
                    else
                    {
                        bestScore = Math.Max(bestScore, player.KillScore);
                    }
                }

                SetScoreDisplaySignal?.Fire(localScore, bestScore);
            }
        }

        /// <summary>
        /// An owner switch moves the local team, so all rows are recoloured, while any other
        /// player's switch only recolours that row; in both cases the row moves to its new team's
        /// list.
        /// </summary>
        private void OnTeamChanged(ScoreboardPlayerBinding element, GameTeam team)
        {
            if (_contentView != null && element != null)
            {
                if (element.Player != null && element.Player.IsOwner)
                {
                    _localPlayerTeam = team;
                    RefreshColors();
                }
                else
                {
                    ScoreboardUtils.SetTeamColor(_customColors, element.View, _isTeamBased, team, _localPlayerTeam);
                }

                _contentView.MoveElement(element.View, ScoreboardUtils.GetScoreboardListIndex(team));
            }
        }
        #endregion Socket

        #region Application
        /// <summary>
        /// A reload hides the scoreboard whatever scene location is given.
        /// </summary>
        private void OnApplicationReloaded(SceneLocation sceneLocation)
        {
            Display(false);
        }
        #endregion Application
    }
}
