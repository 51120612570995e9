namespace Source.Game.UI.Gameplay.Trajectory
{
    using UnityEngine;

    /// <summary>
    /// Adding necessary fields for the Update Projectile Trajectory Signal
    /// </summary>
    public struct FireTrajectory
    {
        /// <summary>
        /// The charge duration.
        /// </summary>
        private float _chargeDuration;

        /// <summary>
        /// The force base.
        /// </summary>
        private float _forceBase;

        /// <summary>
        /// The weapon force.
        /// </summary>
        private float _weaponForce;

        /// <summary>
        /// The force acceleration.
        /// </summary>
        private float _forceAcceleration;

        /// <summary>
        /// The start position.
        /// </summary>
        private Vector2 _startPosition;

        /// <summary>
        /// The aim direction.
        /// </summary>
        private Vector2 _aimDirection;

        /// <summary>
        /// The ammo percent.
        /// </summary>
        private float _ammoPercent;

        /// <summary>
        /// The gravity.
        /// </summary>
        private float _gravity;

        /// <summary>
        /// Constructor for the FireTrajectory object
        /// </summary>
        /// <param name="chargeDuration">The charge duration.</param>
        /// <param name="forceBase">The force base.</param>
        /// <param name="weaponForce">The weapon force.</param>
        /// <param name="forceAcceleration">The force acceleration.</param>
        /// <param name="startPosition">The start position.</param>
        /// <param name="aimDirection">The aim direction.</param>
        /// <param name="ammoPercent">The ammo percent.</param>
        /// <param name="gravity">The gravity.</param>
        public FireTrajectory(float chargeDuration, float forceBase, float weaponForce, float forceAcceleration, Vector2 startPosition, Vector2 aimDirection, float ammoPercent, float gravity)
        {
            _chargeDuration = chargeDuration;
            _forceBase = forceBase;
            _weaponForce = weaponForce;
            _forceAcceleration = forceAcceleration;
            _startPosition = startPosition;
            _aimDirection = aimDirection;
            _ammoPercent = ammoPercent;
            _gravity = gravity;
        }

        /// <summary>
        /// Gets the charge duration.
        /// </summary>
        /// <value>
        /// The charge duration.
        /// </value>
        public float ChargeDuration
        {
            get { return _chargeDuration; }
        }

        /// <summary>
        /// Gets the force base.
        /// </summary>
        /// <value>
        /// The force base.
        /// </value>
        public float ForceBase
        {
            get { return _forceBase; }
        }

        /// <summary>
        /// Gets the weapon force.
        /// </summary>
        /// <value>
        /// The weapon force.
        /// </value>
        public float WeaponForce
        {
            get { return _weaponForce; }
        }

        /// <summary>
        /// Gets the force acceleration.
        /// </summary>
        /// <value>
        /// The force acceleration.
        /// </value>
        public float ForceAcceleration
        {
            get { return _forceAcceleration; }
        }

        /// <summary>
        /// Gets the start position.
        /// </summary>
        /// <value>
        /// The start position.
        /// </value>
        public Vector2 StartPosition
        {
            get { return _startPosition; }
        }

        /// <summary>
        /// Gets the aim direction.
        /// </summary>
        /// <value>
        /// The aim direction.
        /// </value>
        public Vector2 AimDirection
        {
            get { return _aimDirection; }
        }

        /// <summary>
        /// Gets the ammo percent.
        /// </summary>
        /// <value>
        /// The ammo percent.
        /// </value>
        public float AmmoPercent
        {
            get { return _ammoPercent; }
        }

        /// <summary>
        /// Gets the gravity.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        public float Gravity
        {
            get { return _gravity; }
        }
    }
}
