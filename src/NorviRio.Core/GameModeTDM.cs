/*
 * Scores team deathmatch outside the skirmish state. A kill by a player on another team scores for
 * the killer's team, a death with no instigator costs the victim's team a point, and kills between
 * teammates change nothing.
 */
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    /// <summary>
    /// The team deathmatch game mode.
    /// </summary>
    public class GameModeTDM : GameModeTeamBase<GameModeTDM, Data.GameModeNetState>
    {

        public GameModeTDM() { }

        public override void OnPlayerDied(PlayerDeathInfo info)
        {
            base.OnPlayerDied(info);

            if (State != GameState.Skirmish)
            {
                if (info.Instigator != null)
                {
                    if (!info.Instigator.CompareTeam(info.Victim))
                        AddScore(info.Instigator.Team);
                }
                else
                {
                    RemoveScore(info.Victim.Team);
                }
            }
        }

    }
}
