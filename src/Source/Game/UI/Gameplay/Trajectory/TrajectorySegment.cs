namespace Source.Game.UI.Gameplay.Trajectory
{
    using SBM.DependencyInjection.Factories;
    using UnityEngine;

    /// <summary>
    /// TrajectorySegment is a monobehaviour designed to spawn as part of a pool to represent a part of the trajectory of a projectile.
    /// </summary>
    public sealed class TrajectorySegment : MonoPoolable
    {
        /// <summary>
        /// Reference to the Image component of the trajectory.
        /// </summary>
        [SerializeField]
        private SpriteRenderer _image = null;

        /// <summary>
        /// Gets or sets the color of the sprite
        /// </summary>
        /// <value>
        /// The color property
        /// </value>
        public Color Color
        {
            get { return !ReferenceEquals(_image, null) ? _image.color : Color.white; }
            set
            {
                if (!ReferenceEquals(_image, null))
                {
                    _image.color = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the sprite
        /// </summary>
        /// <value>
        /// The size property
        /// </value>
        public Vector2 Size
        {
            get { return _image.size; }

            set { _image.size = value; }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (ReferenceEquals(_image, null))
            {
                LogError("Image reference not set! GameObject: {0}", name);
            }

            _transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Enables the rendering of the sprite.
        /// </summary>
        public override void Create()
        {
            if (!_active)
            {
                _active = true;
                _image.enabled = true;
            }
        }

        /// <summary>
        /// Disables the rendering of the sprite.
        /// </summary>
        public override void Release()
        {
            if (_active)
            {
                _active = false;
                _image.enabled = false;
            }
        }
    }
}
