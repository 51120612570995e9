/*
 * Scene marker for a jump pad that exports its z rotation and Force, and draws an arrow whose
 * length equals Force along the object's local up.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public class JumperAnchor : SceneAnchorBase<JumpAnchor>
{
    public float Force = 10f;

    public override JumpAnchor CreateSceneAnchor()
    {
        JumpAnchor anchor = base.CreateSceneAnchor();
        // Unity reports eulerAngles.z in degrees from 0 to 360, and only the rotation about z is
        // exported.
        anchor.Angle = transform.eulerAngles.z;
        anchor.Force = Force;

        return anchor;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.gray;
        Gizmos.DrawWireSphere(transform.position, 0.5f);

        float force = Force;
        // With Force 10, the shaft ends 10 units along local up, and the two head lines run back
        // from the tip to local points (-1, 9) and (1, 9).
        Vector3 direction = transform.rotation * Vector3.up;
        Vector3 left = transform.rotation * new Vector3(-0.1f, 0.9f, 0f);
        Vector3 right = transform.rotation * new Vector3(0.1f, 0.9f, 0f);
        direction *= force;
        left *= force;
        right *= force;
        Gizmos.DrawLine(transform.position, transform.position + direction);
        Gizmos.DrawLine(transform.position + direction, transform.position + left);
        Gizmos.DrawLine(transform.position + direction, transform.position + right);
        // A fully transparent sphere adds no visible colour but gives the anchor a clickable area
        // in the Scene view.
        Gizmos.color = Color.clear;
        Gizmos.DrawSphere(transform.position, 0.5f);
    }
}
