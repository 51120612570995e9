/*
 * Lists scoreboard rows in one or two content areas, with per-team titles, scores and join or
 * spectate buttons, using dependencies injected through the private setters. Initialize checks the
 * injections and wires the buttons, and OnDestroy unwires them and clears the row pool. List index
 * 1 means the team B area only in the two-team layout; every other index uses the team A area.
 * Extract copies what is on screen into a MatchStats, and Populate rebuilds rows from one, so a
 * finished round's board can be shown again. ShowRoundOver reparents the board under the game-over
 * location, optionally after a short wait.
 */
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.Settings;
using Source.Core.Util;
using Source.Game.Atlases;
using Source.Game.Gameplay;
using Source.Game.Objects.Players.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Scoreboard
{
    public sealed class ScoreboardView : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// Wait in seconds before the game-over location is shown when ShowRoundOver is asked to
        /// delay.
        /// </summary>
        private const float GameOverWaitTime = 1.3f;

        private ScoreboardViewLayout _layout;

        private IFactory<ScoreboardEntryView> _pool;
        private ICoroutine _coroutineService;
        private RequestJoinSignal _requestJoinSignal;
        private RequestSpectateSignal _requestSpectateSignal;

        [SerializeField]
        private Transform _contentTeamA;

        [SerializeField]
        private Transform _contentTeamB;

        [SerializeField]
        private TMP_Text _scoreTeamA;

        [SerializeField]
        private TMP_Text _scoreTeamB;

        [SerializeField]
        private TMP_Text _titleTeamA;

        [SerializeField]
        private TMP_Text _titleTeamB;

        [SerializeField]
        private GameObject _layoutTeamB;

        [SerializeField]
        private Transform _gameOverLocation;

        [SerializeField]
        private Image _backgroundImage;

        [SerializeField]
        private Button _joinButtonTeamA;

        [SerializeField]
        private Button _joinButtonTeamB;

        [SerializeField]
        private Button _joinButtonSpectator;

        /// <summary>
        /// Write-only properties let the injector fill the private fields, and Initialize then
        /// reports any field that is still null.
        /// </summary>
        [SBM.DependencyInjection.Inject]
        private IFactory<ScoreboardEntryView> Pool { set { _pool = value; } }

        [SBM.DependencyInjection.Inject]
        private ICoroutine CoroutineService { set { _coroutineService = value; } }

        [SBM.DependencyInjection.Inject]
        private RequestJoinSignal RequestJoinSignal { set { _requestJoinSignal = value; } }

        [SBM.DependencyInjection.Inject]
        private RequestSpectateSignal RequestSpectateSignal { set { _requestSpectateSignal = value; } }

        [SBM.DependencyInjection.Inject]
        private IBadgeAtlas BadgeAtlas { get; set; }

        [SBM.DependencyInjection.Inject]
        private ClanAtlas ClanAtlas { get; set; }

        [SBM.DependencyInjection.Inject]
        private IRankAtlas RankAtlas { get; set; }

        [SBM.DependencyInjection.Inject]
        private CustomColors CustomColors { get; set; }


        [SBM.DependencyInjection.Inject]
        private BuildSettings BuildSettings { get; set; }

        public void Initialize()
        {
            if (_pool == null)
            {
                _logger.LogError("IFactory<ScoreboardElementView> not injected!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError("_coroutineService not injected!");
            }

            if (_requestJoinSignal == null)
            {
                _logger.LogError(nameof(_requestJoinSignal) + " is not injected!");
            }

            if(_requestSpectateSignal == null)
            {
                _logger.LogError(nameof(_requestSpectateSignal) + " is not injected!");
            }

            // Missing buttons are logged and not wired; later calls such as SetJoinButtonsActive
            // still use these buttons directly.
            if (_joinButtonTeamA != null)
            {
                _joinButtonTeamA.onClick.AddListener(OnJoinTeamAPressed);
            }
            else
            {
                _logger.LogError(nameof(_joinButtonTeamA) + " is null!");
            }

            if (_joinButtonTeamB != null)
            {
                _joinButtonTeamB.onClick.AddListener(OnJoinTeamBPressed);
            }
            else
            {
                _logger.LogError(nameof(_joinButtonTeamB) + " is null!");
            }

            if (_joinButtonSpectator != null)
            {
                _joinButtonSpectator.onClick.AddListener(OnJoinSpectatorPressed);
            }
            else
            {
                _logger.LogError(nameof(_joinButtonSpectator) + " is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the pool on destroy releases every row spawned by this view.
            if (_pool != null)
            {
                _pool.Clear();
            }

            if (_joinButtonTeamA != null)
            {
                _joinButtonTeamA.onClick.RemoveListener(OnJoinTeamAPressed);
            }

            if (_joinButtonTeamB != null)
            {
                _joinButtonTeamB.onClick.RemoveListener(OnJoinTeamBPressed);
            }

            if (_joinButtonSpectator != null)
            {
                _joinButtonSpectator.onClick.RemoveListener(OnJoinSpectatorPressed);
            }

            _pool = null;
            _coroutineService = null;
        }

        public void SetLayout(ScoreboardViewLayout layout)
        {
            _layout = layout;
            // The layout is stored before the switch, so even an unsupported value changes how
            // IsTeamBContent routes list indexes.
            switch(layout)
            {
                case ScoreboardViewLayout.FreeForAll:
                    if (_layoutTeamB != null)
                    {
                        _layoutTeamB.SetActive(false);
                    }
                    break;

                case ScoreboardViewLayout.TwoTeam:
                    if (_layoutTeamB != null)
                    {
                        _layoutTeamB.SetActive(true);
                    }
                    break;

                default:
                    _logger.LogError("Unsupported scoreboard layout: " + layout);
                    break;
            }
        }

        public ScoreboardEntryView AddElement(int listIndex)
        {
            ScoreboardEntryView result = null;
            // In free-for-all, IsTeamBContent is false for every index, so all rows go to the team
            // A area.
            var teamB = IsTeamBContent(listIndex);

            var contentArea = teamB ? _contentTeamB : _contentTeamA;

            if (_pool != null)
            {
                result = _pool.Spawn();
                // Passing false keeps local transform values, so the pooled row takes the layout
                // of its new parent.
                result.transform.SetParent(contentArea, false);
                result.Init(BadgeAtlas, RankAtlas, ClanAtlas, CustomColors);
            }

            if(teamB)
            {
                // Moving the join button to the end keeps it below the newest row in that list.
                _joinButtonTeamB.transform.SetAsLastSibling();
            }
            else
            {
                _joinButtonTeamA.transform.SetAsLastSibling();
            }

            return result;
        }

        public void RemoveElement(ScoreboardEntryView element)
        {
            if (_pool != null && element != null)
            {
                // The row is detached before despawning, so a pooled row no longer sits in a team
                // list.
                element.transform.SetParent(null, false);
                _pool.Despawn(element);
            }
        }

        public static void SetElementIndex(ScoreboardEntryView element, int index)
        {
            if (element != null)
            {
                element.transform.SetSiblingIndex(index);
            }
        }

        public void MoveElement(ScoreboardEntryView element, int listIndex)
        {
            if (element != null)
            {
                var parent = IsTeamBContent(listIndex) ? _contentTeamB : _contentTeamA;
                // This overload keeps the row's world position while changing its parent, unlike
                // AddElement.
                element.transform.SetParent(parent);
            }
        }

        public void SetTitle(string headerText, int listIndex)
        {
            TMP_Text area = IsTeamBContent(listIndex) ? _titleTeamB : _titleTeamA;
            if(area != null)
            {
                area.text = headerText;
            }
        }

        public void SetScore(string headerText, int listIndex)
        {
            TMP_Text area = IsTeamBContent(listIndex) ? _scoreTeamB : _scoreTeamA;
            if(area != null)
            {
                area.text = headerText;
            }
        }

        public void SetTitleScoreColor(Color color, int listIndex)
        {
            TMP_Text area = IsTeamBContent(listIndex) ? _titleTeamB : _titleTeamA;
            if (area != null)
            {
                area.color = color;
            }

            // The score label is picked with the same routing as the title, so both use the same
            // team's colour.
            area = IsTeamBContent(listIndex) ? _scoreTeamB : _scoreTeamA;
            if (area != null)
            {
                area.color = color;
            }
        }

        internal void ShowRoundOver(bool delay)
        {
            // Runs on the injected coroutine service, not on this component, so this method needs
            // that service to be injected.
            _coroutineService.StartCoroutine(InvokeGameOver(delay));
        }

        private IEnumerator InvokeGameOver(bool delay)
        {
            // Reparenting with local values kept and resetting scale fits the board to the
            // game-over location before that location is shown.
            _transform.SetParent(_gameOverLocation, false);
            _transform.localScale = Vector3.one;

            if (delay)
            {
                yield return new WaitForSeconds(GameOverWaitTime);
            }

            if (_gameOverLocation != null)
            {
                _gameOverLocation.gameObject.SetActive(true);
            }
        }

        public void Extract(MatchStats stats)
        {
            if (stats == null)
            {
                return;
            }

            stats.IsInitialized = true;
            stats.Layout = _layout;
            // Two team entries are always written, even in free-for-all where the team B area is
            // hidden.
            stats.Teams = new List<MatchTeamStats>(2);
            stats.Teams.Add(new MatchTeamStats());
            stats.Teams.Add(new MatchTeamStats());

            stats.Teams[0].ListIndex = 0;
            stats.Teams[0].Color = _titleTeamA.color;
            stats.Teams[0].Score = _scoreTeamA.text;
            stats.Teams[0].Title = _titleTeamA.text;

            stats.Teams[1].ListIndex = 1;
            stats.Teams[1].Color = _titleTeamB.color;
            stats.Teams[1].Score = _scoreTeamB.text;
            stats.Teams[1].Title = _titleTeamB.text;

            // Each active pooled row is copied, including its sibling index, so PopulateTeam can
            // restore the order.
            for (int i = 0; i < _pool.GetTotalActive(); ++i)
            {
                var playerElement = _pool.Objects[i];
                var playerStats = new MatchPlayerStats();

                playerStats.BackgroundColor = playerElement.BackgroundColor;
                playerStats.TextColor = playerElement.TextColor;
                playerStats.BadgeID = playerElement.BadgeID;
                playerStats.Level = playerElement.Rank;
                playerStats.Name = playerElement.Title;
                playerStats.Score = playerElement.Score;
                playerStats.Kills = playerElement.Kills;
                playerStats.Deaths = playerElement.Deaths;
                playerStats.Assists = playerElement.Assists;
                playerStats.Index = playerElement.transform.GetSiblingIndex();

                playerStats.ClanName = playerElement.ClanTag;
                playerStats.ClanTagSymbol = playerElement.ClanSymbol;
                playerStats.ClanTagColor1 = playerElement.ClanColor1;
                playerStats.ClanTagColor2 = playerElement.ClanColor2;

                // A row is assigned to team 0 only if its parent is the team A area; any other
                // parent counts as team 1.
                var index = playerElement.transform.parent == _contentTeamA ? 0 : 1;
                stats.Teams[index].Players.Add(playerStats);
            }
        }

        public void Populate(MatchStats stats)
        {
            if (stats == null)
            {
                return;
            }

            // The layout must be set before the teams, because it decides where each list index
            // goes.
            SetLayout(stats.Layout);

            for (int i = 0; i < stats.Teams.Count; ++i)
            {
                var team = stats.Teams[i];
                
                PopulateTeam(team);
            }
        }

        public void SetJoinButtonsActive(bool newTeamAIsActive, bool newTeamBIsActive)
        {
            _joinButtonTeamA.gameObject.SetActive(newTeamAIsActive);
            // Team B's join button is shown only in the two-team layout, whatever the caller asks.
            _joinButtonTeamB.gameObject.SetActive(newTeamBIsActive && _layout == ScoreboardViewLayout.TwoTeam);
        }

        public void SetSpectateButtonActive(bool newIsActive)
        {
            _joinButtonSpectator.gameObject.SetActive(newIsActive);
        }

        /// <summary>
        /// Only index 1 in a layout other than FreeForAll is team B; for example, index 1 in
        /// free-for-all and indexes 2 or 3 in any layout all go to team A.
        /// </summary>
        private bool IsTeamBContent(int listIndex)
        {
            return _layout != ScoreboardViewLayout.FreeForAll && listIndex == 1;
        }

        private void PopulateTeam(MatchTeamStats stats)
        {
            if (stats == null)
            {
                return;
            }

            SetTitleScoreColor(stats.Color, stats.ListIndex);
            SetTitle(stats.Title, stats.ListIndex);
            SetScore(stats.Score, stats.ListIndex);

            // Rows are spawned first while the smallest saved index is found, and then each row is
            // filled and placed.
            var elements = new ScoreboardEntryView[stats.Players.Count];

            var min = int.MaxValue;
            for (int i = 0; i < stats.Players.Count; ++i)
            {
                elements[i] = AddElement(stats.ListIndex);
                if (stats.Players[i].Index < min)
                {
                    min = stats.Players[i].Index;
                }
            }

            for (int i = 0; i < stats.Players.Count; ++i)
            {
                var player = stats.Players[i];
                var element = elements[i];
                PopulatePlayer(element, player);

                // Subtracting the smallest saved index keeps the saved order while starting at 0;
                // for example, saved indexes 3, 4 and 5 become 0, 1 and 2.
                SetElementIndex(element, player.Index - min);
            }
        }

        private void PopulatePlayer(ScoreboardEntryView view, MatchPlayerStats stats)
        {
            if (view == null || stats == null)
            {
                return;
            }

            view.BadgeID = stats.BadgeID;
            view.Rank = stats.Level;
            view.Title = stats.Name;
            view.Score = stats.Score;
            view.Kills = stats.Kills;
            view.Deaths = stats.Deaths;
            view.Assists = stats.Assists;
            view.BackgroundColor = stats.BackgroundColor;
            view.TextColor = stats.TextColor;


            // Whether clans are shown depends on the build's feature setting, not on the saved
            // data; when disabled, empty values overwrite any clan left on a pooled row.
            if (BuildSettings.FeatureSettings.Clan)
            {
                view.SetClan(stats.ClanName, stats.ClanTagSymbol, stats.ClanTagColor1, stats.ClanTagColor2);
            }
            else
            {
                view.SetClan(string.Empty, 0, 0, 0);
            }
        }

        private void OnJoinTeamAPressed()
        {
            // Button clicks only fire signals; joining or spectating itself is left to whoever
            // listens to them.
            _requestJoinSignal.Fire(GameTeam.A);
        }

        private void OnJoinTeamBPressed()
        {
            _requestJoinSignal.Fire(GameTeam.B);
        }

        private void OnJoinSpectatorPressed()
        {
            _requestSpectateSignal.Fire();
        }
    }
}
