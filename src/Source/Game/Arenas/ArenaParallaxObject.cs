/*
 * Serializable Inspector entry that pairs a Transform with a parallax speed. Setup records the
 * Transform's current local position and scale, and the setters let other code overwrite those
 * recorded values.
 */
namespace Source.Game.Arenas
{
    using UnityEngine;

    [System.Serializable]
    public sealed class ArenaParallaxObject
    {
        [SerializeField]
        private Transform _transform;

        /// <summary>
        /// Range limits the Inspector value to between 0 and 2.
        /// </summary>
        [Range(0.0f, 2.0f)]
        [SerializeField]
        private float _speed;

        /// <summary>
        /// These are not serialized, so they stay at Vector3.zero until Setup or a setter fills
        /// them.
        /// </summary>
        private Vector3 _originalPosition;
        private Vector3 _originalScale;

        public Transform Transform
        {
            get
            {
                return _transform;
            }
        }

        public float Speed
        {
            get
            {
                return _speed;
            }
        }

        public Vector3 OriginalPosition
        {
            get
            {
                return _originalPosition;
            }

            set
            {
                _originalPosition = value;
            }
        }

        public Vector3 OriginalScale
        {
            get
            {
                return _originalScale;
            }

            set
            {
                _originalScale = value;
            }
        }

        public void Setup()
        {
            // With no Transform assigned, Setup leaves the recorded values untouched.
            if(Transform != null)
            {
                _originalPosition = Transform.localPosition;
                _originalScale = Transform.localScale;
            }
        }
    }
}
