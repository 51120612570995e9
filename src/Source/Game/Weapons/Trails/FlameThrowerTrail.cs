using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    /// <summary>
    /// Keeps the flame particles playing for at least _trailMinSeconds after they start.
    /// </summary>
    public sealed class FlameThrowerTrail : GeneratorTrail
    {
        private bool _isShooting;
        private float _duration;
        
        [SerializeField] private float _trailMinSeconds;
        
        protected override void SetTrailStateImplementation(bool enable)
        {
            // Added a flag in order to avoid spamming Play() and Stop() calls each frame.
            if (_particleSystem != null)
            {
                // Only the first enable starts playback and resets the timer; later enables while
                // shooting just advance it.
                if ( enable && !_isShooting )
                {
                    _isShooting = true;
                    _particleSystem.Play();
                    _duration = 0f;
                }
                else if ( _isShooting )
                {
                    // The timer advances on every call while shooting. A disable arriving before
                    // _trailMinSeconds is ignored, so a later disable call is needed to stop.
                    _duration += Time.deltaTime;
                    
                    if ( !enable && _duration > _trailMinSeconds )
                    {
                        _particleSystem.Stop();
                        _isShooting = false;
                    }
                }
            }
        }

        public override void SetTrailPosition(Vector3 position)
        {
            // Prevent projectile position setter, so we don't lag behind weapon / projectile.
        }

        protected override void UpdateTrailImplementation()
        {
            // Override the base behaviour: the trail is attached to the weapon, and its
            // local position is kept at the start position so it looks naturally like
            // it is being fired out of the weapon.
            if (_transform != null)
            {
                // Local position, so the flame stays put relative to its parent.
                _transform.localPosition = _startPosition;
            }
        }
    }
}
