using SBM.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    using UnityEngine;

    /// <summary>
    /// Public entry points delegate to the protected hooks that subclasses implement. Cleared
    /// reports whether ClearTrail has run since the last enable.
    /// </summary>
    public abstract class BaseProjectileTrail : MonoPoolable, IProjectileTrail
    {
        protected bool _updateTrail;
        protected Vector2 _startPosition;
        private bool _cleared;

        public event TrailFadeComplete FadeCompleteHandler;
        public bool Cleared => _cleared;
        [SerializeField] private bool _attachToProjectile;
        [SerializeField] private bool _attachToWeapon;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Drops every subscriber so handlers are not kept referenced by a destroyed trail.
            FadeCompleteHandler = null;
        }
        
        public void SetTrailState(bool enable)
        {
            if (enable)
            {
                // Only enabling resets the flag, so disabling after ClearTrail still reports
                // Cleared.
                _cleared = false;
            }
            
            SetTrailStateImplementation(enable);
        }

        /// <summary>
        /// To be called once per frame, every frame.
        /// </summary>
        public void UpdateTrail()
        {
            UpdateTrailImplementation();
        }
        
        /// <summary>
        /// Use this when you really need to clear everything immediately in the trail. (Set positions to 0, clear velocities, reset curve etc etc)
        /// </summary>
        public void ResetTrail()
        {
            ResetTrailImplementation();
        }
        
        /// <summary>
        /// Used to set the position of this projectile trail. Not handled in all implementations.
        /// <param name="position">Position of target to follow.</param>
        /// </summary>
        public virtual void SetTrailPosition(Vector3 position)
        {
            if (_transform != null)
            {
                _transform.position = position;
            }
        }

        public virtual void SetTrailRotation(Vector3 rotation)
        {
            if (_transform != null)
            {
                // Only Z is applied, relative to the parent; X and Y of the input are discarded.
                _transform.localEulerAngles = new Vector3(0f, 0f, rotation.z);
            }
        }

        public void SetTrailScale(Vector3 scale)
        {
            if (_transform != null)
            {
                _transform.localScale = scale;
            }
        }

        /// <summary>
        /// Used to cleanly stop the trail. Do all the cleanup while waiting for the trail to disappear.
        /// </summary>
        public void ClearTrail()
        {
            // Set before the hook, so Cleared is true even while an implementation is still fading
            // out.
            _cleared = true;
            ClearTrailImplementation();
        }
        
        /// <summary>
        /// Used to "shoot" the trail towards the destination point.
        /// <param name="distance">Length of the trail.</param>
        /// <param name="destination">Destination Transform.</param>
        /// <param name="destinationPoint">Exact destination point.</param>
        /// </summary>
        public void Travel(float distance, Transform destination, Vector2 destinationPoint)
        {
            DoTravel(distance, destination, destinationPoint);
        }

        /// <summary>
        /// Used to attach this <see cref="BaseProjectileTrail"/> to the given <see cref="Transform"/> anchor.
        /// </summary>
        /// <param name="anchor"><see cref="Transform"/> to attach this <see cref="BaseProjectileTrail"/> to.</param>
        public void AttachTrailToProjectile(Transform anchor)
        {
            if (_transform != null)
            {
                // _attachToProjectile takes precedence over _attachToWeapon. When only
                // _attachToWeapon is set, the current parent is left as it is.
                if (_attachToProjectile)
                {
                    _transform.parent = anchor;
                }
                else if(!_attachToWeapon)
                {
                    _transform.parent = null;
                }
            }
        }

        public void SetStartPosition(Vector2 startPosition)
        {
            // Subclasses read this every update, as the bolt origin or the flame's local position.
            _startPosition = startPosition;
        }
        
        protected abstract void ResetTrailImplementation();
        protected abstract void ClearTrailImplementation();
        protected abstract void UpdateTrailImplementation();
        protected abstract void SetTrailStateImplementation(bool enable);
        protected abstract void DoTravel(float distance, Transform destination, Vector2 destinationPoint);
    }
}
