/*
 * Shows the camera bounds as a wire cube, moved, rotated and scaled with this object, only while
 * the object is selected.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public class SceneVisualBounds : MonoBehaviour
{
    public Bounds CameraBounds;
    
    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(
            transform.TransformPoint(CameraBounds.center),
            transform.TransformVector(CameraBounds.size));
    }
}
