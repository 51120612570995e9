/*
 * Drives a trail made of a ParticleSystem: enabling plays it, while disabling and clearing stop
 * it. Travel, reset and update do nothing. Each step is skipped when no particle system is
 * assigned.
 */
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    public class GeneratorTrail : BaseProjectileTrail
    {
        [SerializeField] protected ParticleSystem _particleSystem;

        /// <summary>
        /// True when the live particle count equals the main module's maxParticles; false when no
        /// particle system is assigned.
        /// </summary>
        protected bool IsAtMaxLife => _particleSystem != null && 
                                      _particleSystem.particleCount == _particleSystem.main.maxParticles;

        protected override void ClearTrailImplementation()
        {
            if (_particleSystem != null)
            {
                _particleSystem.Stop();
            }
        }

        protected override void DoTravel(float distance, Transform destination, Vector2 destinationPoint)
        {
        }

        protected override void ResetTrailImplementation()
        {
        }

        protected override void SetTrailStateImplementation(bool enable)
        {
            if (_particleSystem != null)
            {
                if (enable)
                {
                    _particleSystem.Play();
                }
                else
                {
                    _particleSystem.Stop();
                }
            }
        }

        protected override void UpdateTrailImplementation()
        {
        }
    }
}
