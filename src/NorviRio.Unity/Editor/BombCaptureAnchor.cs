/*
 * Scene marker that exports a plain NorviRio.Core.BombCaptureAnchor and draws a half-transparent
 * yellow unit cube in the editor.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public class BombCaptureAnchor : SceneAnchorBase<NorviRio.Core.BombCaptureAnchor>
{
    private void OnDrawGizmos()
    {
        Color color = Color.yellow;
        color.a = 0.5f;
        Gizmos.color = color;
        Gizmos.DrawCube(transform.position, Vector3.one);
    }
}
