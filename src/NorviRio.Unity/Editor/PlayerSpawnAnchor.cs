/*
 * Scene marker for a player spawn that exports its team and draws a sphere of radius 1, coloured
 * by that team.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public class PlayerSpawnAnchor : SceneAnchorBase<Core.PlayerSpawnAnchor>
{
    /// <summary>
    /// Defaults to All, so a newly placed spawn shows magenta until a team is chosen.
    /// </summary>
    public GameTeam Team = GameTeam.All;

    public override Core.PlayerSpawnAnchor CreateSceneAnchor()
    {
        Core.PlayerSpawnAnchor anchor = base.CreateSceneAnchor();
        anchor.Team = Team;

        return anchor;
    }

    public void OnDrawGizmos()
    {
        Color color = Color.white;

        // Any GameTeam value not listed below keeps the white default.
        switch (Team)
        {
            case GameTeam.None:
                color = Color.grey;
                break;
            case GameTeam.All:
                color = Color.magenta;
                break;
            case GameTeam.Team1:
                color = Color.red;
                break;
            case GameTeam.Team2:
                color = Color.blue;
                break;
        }
        
        // A very faint fill at 0.1 alpha sits under a stronger 0.5 alpha outline, so the sphere
        // stays see-through.
        color.a = 0.1f;
        Gizmos.color = color;
        Gizmos.DrawSphere(transform.position, 1f);

        color.a = 0.5f;
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, 1f);
    }
}
