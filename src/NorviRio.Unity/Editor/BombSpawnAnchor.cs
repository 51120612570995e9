/*
 * Scene marker that exports a generic SceneAnchor tagged "BombSpawn" and draws a white sphere of
 * radius 0.5 in the editor.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public class BombSpawnAnchor : SceneAnchorBase<SceneAnchor>
{
    public override SceneAnchor CreateSceneAnchor()
    {
        SceneAnchor anchor = base.CreateSceneAnchor();
        // This overwrites any Tag typed in the inspector, because base.CreateSceneAnchor copies
        // that field first.
        anchor.Tag = "BombSpawn";

        return anchor;
    }

    private void OnDrawGizmos()
    {
        Color color = Color.white;
        color.a = 0.75f;
        Gizmos.color = color;
        Gizmos.DrawSphere(transform.position, 0.5f);

        color.a = 0.5f;
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, 0.5f);
    }
}
