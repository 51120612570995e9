/*
 * Base for trails that cycle through frames. While _updateTrail is set, each update advances an
 * animation clock and turns it into a frame index that subclasses use to pick a texture or sprite.
 */
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    public abstract class MultiTexturedTrail : BaseProjectileTrail
    {
        public float AnimationSpeed = 1f;

        protected float _currentAnimationTime;
        protected int _frameCount;
        protected int _currentFrame;
        protected bool _fading;
        protected Vector2 _cachedVector;
        protected MaterialPropertyBlock _shaderPropertyBlock;

        protected override void Awake()
        {
            base.Awake();

            _shaderPropertyBlock = new MaterialPropertyBlock();
        }

        protected override void UpdateTrailImplementation()
        {
            if (_updateTrail)
            {
                _currentAnimationTime += Time.deltaTime * AnimationSpeed;
                
                // Simple modulus calculation to decide on what frame we currently are.
                if (_frameCount != 0)
                {
                    // Rounds the clock to the nearest whole frame and wraps it. With
                    // AnimationSpeed 1 and 4 frames, 5.6 seconds rounds to 6, giving frame 2.
                    _currentFrame = Mathf.RoundToInt(_currentAnimationTime) % _frameCount;
                }
                else
                {
                    _currentFrame = 0;
                }
            }
        }
    }
}
