/*
 * Particle piece that stops emitting on detach, letting live particles finish. On attach it snaps
 * to the new parent's origin at unit scale and replays.
 */
using UnityEngine;

namespace Source.Game.Objects
{
    public class DetachableGooFragment : DetachableBase
    {
        [SerializeField] private ParticleSystem _particleSystem;

        protected override void DetachImplementation()
        {
            _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        protected override void AttachImplementation(Transform t)
        {
            _transform.localPosition = Vector3.zero;
            _transform.localScale = Vector3.one;
            _particleSystem.Play();
        }
    }
}
