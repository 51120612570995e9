/*
 * Drives local scale and Euler rotation from the single lerpValue every frame, and through
 * ExecuteInEditMode in the editor too. Vector3.Lerp clamps lerpValue to 0..1, so at 0.5 the scale
 * sits halfway between _startScale and _endScale.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AE_ScaleObject : MonoBehaviour
{
    [SerializeField]
    private Vector3 _startScale = Vector3.one;
    [SerializeField]
    private Vector3 _endScale = Vector3.one;
    [SerializeField]
    private Vector3 _startRotation;
    [SerializeField]
    private Vector3 _endRotation;
    public float lerpValue;

    private Vector3 scale;
    private Vector3 rotation;

    public AE_ScaleObject()
    {
    }

    private void Update()
    {
        scale = Vector3.Lerp(_startScale, _endScale, lerpValue);
        this.transform.localScale = scale;

        rotation = Vector3.Lerp(_startRotation, _endRotation, lerpValue);
        this.transform.localEulerAngles = rotation;


    }
}
