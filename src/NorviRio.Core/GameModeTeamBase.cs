/*
 * Base for two-team game modes. Joining players go to the team with fewer players, then to the one
 * with more bots, then at random. In custom games a player's preset team is kept unless that team
 * already holds half the playlist's maximum. The game ends when either team's score reaches the
 * goal limit, counts equal scores as a tie, and adds a teammate-proximity term to spawn weights;
 * GetTeamCounts supplies the per-team totals behind each placement.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
using NorviRio.Data;
using Source.Core.WebServices.Data;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Neon.Core.Utils;
using Newtonsoft.Json;

namespace NorviRio.Core
{
    /// <summary>
    /// A game mode that splits players into 2 teams.
    /// </summary>
    public class GameModeTeamBase<T, U> : GameModeBase<T, U>
        where T : GameModeTeamBase<T, U>, new()
        where U : GameModeNetState, new()
    {
        public GameModeTeamBase() { }

        [JsonIgnore]
        override public bool IsTeamBased
        {
            get { return true; }
        }

        public override void OnPlayerAdded(BasePlayerController player)
        {
            base.OnPlayerAdded(player);

            // Custom games keep the team the player arrived with where possible; other games
            // always assign one.
            if (GameInstance.IsCustom)
            {
                HandleCustomGameTeamPreference(player);
            }
            else
            {
                player.Team = GetTeamForPlayer(player);
            }
        }

        void HandleCustomGameTeamPreference(BasePlayerController player)
        {
            var game = GameInstance;

            // no team specified: assign team as normal
            if (player.Team == GameTeam.None)
            {
                player.Team = GetTeamForPlayer(player);
            }
            else if (game.Playlist != null)
            {
                // Integer division, so a playlist of 9 players allows at most 4 per team.
                int maxTeamSize = game.Playlist.MaxPlayers / 2;
                // team is specified: check if its full
                GetTeamCounts(out int team1count, out int team2count, out int team1botcount, out int team2botcount, player);

                // The joining player is excluded from the counts, so a team is full only when
                // maxTeamSize others are already on it; the player is then placed by the normal
                // rule.
                if (player.Team == GameTeam.Team1 && team1count >= maxTeamSize)
                {
                    player.Team = GetTeamForPlayer(player);
                } else if (player.Team == GameTeam.Team2 && team2count >= maxTeamSize)
                {
                    player.Team = GetTeamForPlayer(player);
                }
            }
            else // game has no playlist, forcefully assign team
            {
                Logger.LogWarning($"{nameof(HandleCustomGameTeamPreference)} called when game has no playlist! Auto assigning team");
                player.Team = GetTeamForPlayer(player);
            }
        }

        public override void ShuffleTeams()
        {
            // Custom games keep their chosen teams, so the shuffle does nothing there.
            if (GameInstance.IsCustom)
                return;

            base.ShuffleTeams();

            // Players are reassigned in list order, and each GetTeamForPlayer call sees the teams
            // as changed by earlier iterations.
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                var player = GameInstance.Players[i];
                player.SwitchTeam(GetTeamForPlayer(player));
            }
        }

        public override bool IsGoalReached()
        {
            // A goal limit of zero means the game never ends by score.
            if (ModeInfo.GoalLimit == 0)
                return false;

            return Team1Score >= ModeInfo.GoalLimit || Team2Score >= ModeInfo.GoalLimit;
        }

        public override bool IsTied()
        {
            return Team1Score == Team2Score;
        }

        public override float GetSpawnWeight(BasePlayerController player, PlayerSpawnAnchor spawnAnchor)
        {
            var weight = base.GetSpawnWeight(player, spawnAnchor);
            float curweight = 0.0f;

            // Only living teammates with a controlled entity count; the player being spawned and
            // opponents are skipped.
            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                var p = GameInstance.Players[i];
                if (p == player) continue;
                if (p.ControlledEntity == null) continue;
                if (p.ControlledEntity is IDamageable d && !d.IsAlive) continue;
                if (p.CompareTeam(player) == false) continue;

                var sqrdst = (p.ControlledEntity.Position - spawnAnchor.Position).SquareMagnitude;

                // A teammate at squared distance d under 25 adds (1 - d*0.2)*10, which is 10 at d
                // = 0 and 8 at d = 1. Between 25 and 2500 the term is d*0.01, so d = 100 adds 1,
                // and any farther teammate adds a flat 0.5.
                if (sqrdst < 5.0f * 5.0f)
                {
                    curweight += (1.0f - sqrdst * 0.2f) * 10;
                }
                else if (sqrdst < 50.0f * 50.0f)
                {
                    curweight += sqrdst * 0.01f;
                }
                else
                {
                    curweight += 0.5f;
                }
            }

            return curweight + weight;
        }

        void LogTeams()
        {
            StringBuilder team1Builder = new StringBuilder("Team 1: ");
            StringBuilder team2Builder = new StringBuilder("Team 2: ");

            for (int i = 0; i < GameInstance.Players.Count; ++i)
            {
                var player = GameInstance.Players[i];

                // Every player not on Team1, including players with no team, is listed under team
                // 2.
                if (player.CompareTeam(GameTeam.Team1))
                {
                    team1Builder.Append($"{player.Name} ");
                }
                else
                {
                    team2Builder.Append($"{player.Name} ");
                }
            }
            Logger.Log("-------------------------------------------------");
            Logger.Log(team1Builder.ToString());
            Logger.Log(team2Builder.ToString());
            Logger.Log("-------------------------------------------------");
        }


        /// <summary>
        /// Gets the data for what team players should join by default.
        /// This is mostly used for matching players of similar skill and avoiding being overpowered by bots.
        /// </summary>
        public virtual GameTeam GetTeamForPlayer(BasePlayerController player)
        {
            GetTeamCounts(out int team1TotalPlayerCount, out int team2TotalPlayerCount, out int team1BotCount, out int team2BotCount, null);

            // Fewer total players wins first, so with 3 against 4 the player goes to Team1.
            if (team1TotalPlayerCount != team2TotalPlayerCount)
                return team1TotalPlayerCount < team2TotalPlayerCount ? GameTeam.Team1 : GameTeam.Team2;

            // With equal totals the team with more bots takes the player: 3 versus 3 with 2 bots
            // on Team1 and 1 on Team2 picks Team1.
            if (team1BotCount != team2BotCount)
                return team1BotCount > team2BotCount ? GameTeam.Team1 : GameTeam.Team2;

            // Next(0, 2) returns 0 or 1, giving an even split.
            return GameInstance.RNG.Next(0, 2) == 0 ? GameTeam.Team1 : GameTeam.Team2;
        }

        void GetTeamCounts(out int team1TotalPlayerCount, out int team2TotalPlayerCount, out int team1BotCount, out int team2BotCount, BasePlayerController playerToignore = null)
        {
            team1TotalPlayerCount = 0;
            team2TotalPlayerCount = 0;
            team1BotCount = 0;
            team2BotCount = 0;

            List<BasePlayerController> players = GameInstance.Players;
            int count = players.Count;
            for (int i = 0; i < count; ++i)
            {
                BasePlayerController player = players[i];
                // Players on neither team are not counted at all.
                if (player == playerToignore)
                    continue;

                if (player.Team == GameTeam.Team1)
                {
                    ++team1TotalPlayerCount;
                    if (!player.IsHuman)
                        ++team1BotCount;
                }
                else if (player.Team == GameTeam.Team2)
                {
                    ++team2TotalPlayerCount;
                    if (!player.IsHuman)
                        ++team2BotCount;
                }
            }
        }

    }
}
