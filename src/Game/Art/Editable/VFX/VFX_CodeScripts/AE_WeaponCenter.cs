/*
 * CenterWeapon moves _blueprint opposite to _anchor's local offset, so an anchor at (1,0,2) puts
 * the blueprint at (-1,0,-2); WeaponPositionReset returns it to zero.
 */
using UnityEngine;

public class AE_WeaponCenter : MonoBehaviour
{
    [SerializeField]
    private Transform _anchor;
    [SerializeField]
    private Transform _blueprint;

    public AE_WeaponCenter()
    {
    }

    public void CenterWeapon()
    {
        if (_anchor && _blueprint)
        {
            _blueprint.localPosition = -_anchor.localPosition;
        }
    }

    public void WeaponPositionReset()
    {
        _blueprint.localPosition = Vector3.zero;
    }
}
