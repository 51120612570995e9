/*
 * Each frame, places the target at a local position interpolated between two points, with value
 * clamped to 0–1.
 */
using UnityEngine;

public class AE_LerpTransform : MonoBehaviour 
{
    [SerializeField]
    private Transform _transform;

    [SerializeField]
    private Vector3 _startPos;

    [SerializeField]
    private Vector3 _endPos;

    public float value;

    void Update()
    {
        _transform.localPosition = Vector3.Lerp(_startPos, _endPos, value);
    }
}
