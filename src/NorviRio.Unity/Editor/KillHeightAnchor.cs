/*
 * Exports a Core.KillHeightAnchor and draws a red horizontal line at its height, running from x =
 * -1000 to 1000 on z = 0.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public sealed class KillHeightAnchor : SceneAnchorBase<NorviRio.Core.KillHeightAnchor>
{
    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(new Vector3(-1000f, transform.position.y, 0f), new Vector3(1000f, transform.position.y, 0f));
    }
}
