/*
 * Free-for-all scoring on kill counts. Joining players get GameTeam.None, and the goal is reached
 * once any player's KillScore meets the mode's goal limit. GetWinningPlayer picks the top scorer
 * unless IsTied finds more than one player sharing the top score.
 */
using Source.Core.WebServices.Data;
using Neon.Core.Server;
using Neon.Core.GameEngine;

namespace NorviRio.Core
{
    /// <summary>
    /// The deathmatch free-for-all game mode.
    /// </summary>
    public class GameModeFFA : GameModeBase<GameModeFFA, Data.GameModeNetState>
    {
        public GameModeFFA() { }

        public override void OnPlayerAdded(BasePlayerController player)
        {
            base.OnPlayerAdded(player);
            player.Team = GameTeam.None;
        }

        public override void OnPlayerDied(PlayerDeathInfo info)
        {
            base.OnPlayerDied(info);
        }

        public override bool IsGoalReached()
        {
            for (int i = 0; i < GameInstance.Players.Count; i++)
            {
                if (GameInstance.Players[i].KillScore >= ModeInfo.GoalLimit)
                    return true;
            }
            return false;
        }

        public override bool IsTied()
        {
            BasePlayerController highest = null;
            int highestScore = 0;

            // highestScore counts players tied with the current leader and restarts at zero when a
            // new leader appears. For scores 5, 7, 7, the first 7 leads with count 0 and the next
            // 7 raises it to 1, so the result is a tie.
            for (int i = 0; i < GameInstance.Players.Count; i++)
            {
                if (highest == null || GameInstance.Players[i].KillScore > highest.KillScore)
                {
                    highest = GameInstance.Players[i];
                    highestScore = 0;
                }
                else if (GameInstance.Players[i].KillScore == highest.KillScore)
                {
                    ++highestScore;
                }
            }

            return highestScore > 0;
        }

        /// <summary>
        /// The player with the most kills, as the goal and the tie count them (null on a tie).
        /// </summary>
        public override BasePlayerController GetWinningPlayer(out bool isTie)
        {
            BasePlayerController highest = null;
            // With no players, highest stays null and IsTied returns false, so the result is null
            // with isTie false.
            for (int i = 0; i < GameInstance.Players.Count; i++)
            {
                if (highest == null || GameInstance.Players[i].KillScore > highest.KillScore)
                    highest = GameInstance.Players[i];
            }

            isTie = IsTied();
            return isTie ? null : highest;
        }

    }
}
