/*
 * Projectile piece that resets to its new parent's origin at unit scale when attached and clears
 * its ribbon trail when detached. The trail is never reparented here, and a missing trail is only
 * logged.
 */
using UnityEngine;

namespace Source.Game.Objects
{
    public class DetachableVenomProjectile : DetachableBase
    {
        [SerializeField] private RibbonTrial _ribbonTrail;

        protected override void Awake()
        {
            base.Awake();

            if (_ribbonTrail == null)
            {
                _logger.LogError("Ribbon Trail is not linked in the inspector");
            }
        }

        protected override void AttachImplementation(Transform t)
        {
            _transform.localPosition = Vector3.zero;
            _transform.localScale = Vector3.one;
        }

        protected override void DetachImplementation()
        {
            if (_ribbonTrail != null)
            {
                _ribbonTrail.Clear();
            }
        }
    }
}
