/*
 * Copies the source's world rotation onto this transform every frame.
 */
using UnityEngine;

public class CopyRotations : MonoBehaviour
{
    public Transform source;
    private void Update()
    {
        transform.rotation = source.rotation;
    }

}
