/*
 * Moves a ribbon trail between this object and the scene root. Attach reactivates the trail,
 * clears it, and puts it back under this transform with its original local scale. Detach unparents
 * the trail in place, sets unit scale and hides it.
 */
using UnityEngine;

namespace Source.Game.Objects
{
    public class DetachableRibbonTrail : DetachableBase
    {
        [SerializeField] private RibbonTrial _ribbonTrail;

        private Vector3 _originalScale;

        protected override void Awake()
        {
            base.Awake();

            if (_ribbonTrail == null)
            {
                _logger.LogError("Ribbon Trail is not linked in the inspector");
            }

            // Scale is recorded once here and restored on every Attach. If the trail is missing,
            // the error is logged first.
            _originalScale = _ribbonTrail.transform.localScale;
        }

        protected override void AttachImplementation(Transform t)
        {
            if (_ribbonTrail != null)
            {
                _ribbonTrail.gameObject.SetActive(true);
                _ribbonTrail.Clear();
                // false keeps the trail's local values, which the next lines then reset to sit on
                // this transform.
                _ribbonTrail.transform.SetParent(_transform, false);
                _ribbonTrail.transform.localPosition = Vector3.zero;
                _ribbonTrail.transform.localRotation = Quaternion.identity;
                _ribbonTrail.transform.localScale = _originalScale;
            }

            // The holder itself is also reset to its new parent's origin and rotation.
            _transform.localRotation = Quaternion.identity;
            _transform.localPosition = Vector3.zero;
        }

        protected override void DetachImplementation()
        {
            if (_ribbonTrail != null)
            {
                // true keeps the trail's world position as it leaves this object.
                _ribbonTrail.transform.SetParent(null, true);
                _ribbonTrail.transform.localScale = Vector3.one;
                _ribbonTrail.gameObject.SetActive(false);
            }
        }
    }
}
