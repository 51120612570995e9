/*
 * Connects one PlayerFacade to one ScoreboardEntryView row and keeps the row in sync with the
 * player's events. Ready and host events are subscribed in the constructor for the binding's whole
 * life. Score, kills, deaths, assists and team events are subscribed only while
 * SetStatRefresh(true) is in effect. Score and team changes are re-raised as ScoreChanged and
 * TeamChanged with the binding itself, so the owner can reorder or move rows. Dispose must be
 * called to remove every subscription from the player.
 */
using Source.Game.Objects.Players.Client;
using System;

namespace Source.Game.UI.Scoreboard
{
    public sealed class ScoreboardPlayerBinding : IDisposable
    {
        public delegate void ScoreChangedHandler(ScoreboardPlayerBinding element, int score);
        public delegate void TeamChangedHandler(ScoreboardPlayerBinding element, NorviRio.Core.GameTeam team);
        
        public event TeamChangedHandler TeamChanged;
        public event ScoreChangedHandler ScoreChanged;
        
        private ScoreboardEntryView _view;
        private PlayerFacade _player;
        private int _score;
        /// <summary>
        /// Tracks whether the stat events are currently subscribed, so repeated SetStatRefresh
        /// calls never add or remove a handler twice.
        /// </summary>
        private bool _refreshEnabled;
        private bool _showRank;


        public ScoreboardPlayerBinding(PlayerFacade player, ScoreboardEntryView view, bool showRank, bool hasClans)
        {
            _player = player;
            _showRank = showRank;

            // These two subscriptions are made at construction, independently of stat refresh, and
            // are only removed in Dispose.
            _player.IsReadyChanged += OnIsReadyChanged;
            _player.IsHostChanged += OnIsHostChanged;
            _view = view;
            // Zeroes the row's stats and the cached score; no ScoreChanged handler can be attached
            // yet, so the raised event reaches nobody here.
            ClearStats();
            if(_view != null)
            {
                _view.BadgeID = player.BadgeID;
                _view.Title = _player.Name;
                _view.IsReady = _player.GetShouldDisplayReady();
                _view.IsHost = _player.GetIsHost();

                // Set clan and rank
                if(hasClans)
                {
                    _view.SetClan(player.ClanTag, player.ClanSymbol, player.ClanColor1, player.ClanColor2);
                }
                else
                {
                    // When clans are off, an empty tag with all-zero values is written, so a
                    // reused pooled row does not keep the previous player's clan.
                    _view.SetClan(string.Empty, 0, 0, 0);
                }

                if (_showRank)
                {
                    _view.Rank = _player.Rank;
                }
                else
                {
                    // Rank 0 blanks the rank text in the view.
                    _view.Rank = 0;
                }
            }
        }

        public ScoreboardEntryView View { get { return _view; } }
        public PlayerFacade Player { get { return _player; } }

        public int Score { get { return _score; } }

        public void Dispose()
        {
            if (_player != null)
            {
                _player.IsReadyChanged -= OnIsReadyChanged;
                _player.IsHostChanged -= OnIsHostChanged;
            }
            // Turning refresh off when it was never on returns early, so Dispose is safe to call
            // in either state.
            SetStatRefresh(false);
        }

        public void ClearStats()
        {
            OnScoreChanged(0);
            OnKillsChanged(0);
            OnDeathsChanged(0);
            OnAssistsChanged(0);
        }

        public void SetStatRefresh(bool enabled)
        {
            // The early return makes the call idempotent; for example, enabling twice subscribes
            // each handler once and not twice.
            if (_refreshEnabled == enabled)
            {
                return;
            }

            _refreshEnabled = enabled;
            if (enabled)
            {
                _player.PlayerScoreChanged += OnScoreChanged;
                _player.PlayerKillsChanged += OnKillsChanged;
                _player.PlayerDeathsChanged += OnDeathsChanged;
                _player.PlayerAssistsChanged += OnAssistsChanged;
                _player.TeamChanged += OnTeamChanged;

                // After subscribing, the current values are pushed once, because the events only
                // report later changes.
                OnScoreChanged(_player.Score);
                OnKillsChanged(_player.Kills);
                OnDeathsChanged(_player.Deaths);
                OnAssistsChanged(_player.Assists);

                if(_view != null)
                {
                    _view.Title = _player.Name;
                    if (_showRank)
                    {
                        _view.Rank = _player.Rank;
                    }
                }
            }
            else
            {
                _player.PlayerScoreChanged -= OnScoreChanged;
                _player.PlayerKillsChanged -= OnKillsChanged;
                _player.PlayerDeathsChanged -= OnDeathsChanged;
                _player.PlayerAssistsChanged -= OnAssistsChanged;
                _player.TeamChanged -= OnTeamChanged;
            }
        }

        /// <summary>
        /// Updates the cached score that the owner reads through Score, then the row, then notifies
        /// listeners with the new value.
        /// </summary>
        private void OnScoreChanged(int score)
        {
            _score = score;
            if(_view != null)
            {
                _view.Score = _score;
            }

            if(ScoreChanged != null)
            {
                ScoreChanged(this, score);
            }
        }

        private void OnKillsChanged(int kills)
        {
            if(_view != null)
            {
                _view.Kills = kills;
            }
        }

        private void OnDeathsChanged(int deaths)
        {
            if(_view != null)
            {
                _view.Deaths = deaths;
            }
        }

        private void OnAssistsChanged(int assists)
        {
            if(_view != null)
            {
                _view.Assists = assists;
            }
        }

        private void OnTeamChanged(NorviRio.Core.GameTeam team)
        {
            if (TeamChanged != null)
            {
                TeamChanged(this, team);
            }
        }

        private void OnIsReadyChanged(bool isReady)
        {
            if (_view != null)
            {
                _view.IsReady = isReady;
            }
        }
        private void OnIsHostChanged(bool isHost)
        {
            if (_view != null)
            {
                _view.IsHost = isHost;
            }
        }
    }
}
