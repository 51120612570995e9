/*
 * Moves its own transform toward a target transform on the axes chosen by the mirror flags. Awake
 * records the starting position. On each Update, once SetMirrorTarget has supplied a target, every
 * flagged axis is set to a lerp between that starting value and the target's coordinate, weighted
 * by the axis ratio. Unflagged axes keep the current position, and until a target is set Update
 * does nothing.
 */
using UnityEngine;
using SBM;

namespace Source.Game.Cameras
{
    public sealed class MirrorPosition : SBMBehaviour
    {
        private Transform _mirrorTransform;
        private Vector3 _originalPosition;
        private Vector3 _cachedVector;
        
        [SerializeField]
        private bool _mirrorX;
        [SerializeField]
        private bool _mirrorY;
        [SerializeField]
        private bool _mirrorZ;

        /// <summary>
        /// Ratios run from 0 to 1 in the inspector: 0 keeps the starting coordinate and 1 copies
        /// the target's coordinate.
        /// </summary>
        [SerializeField][Range(0,1)]
        private float _ratioX = 1f;
        [SerializeField][Range(0,1)]
        private float _ratioY = 1f;
        [SerializeField][Range(0,1)]
        private float _ratioZ = 1f;

        public bool MirrorX
        {
            get => _mirrorX;
            set => _mirrorX = value;
        }
        
        public bool MirrorY
        {
            get => _mirrorY;
            set => _mirrorY = value;
        }

        public bool MirrorZ
        {
            get => _mirrorZ;
            set => _mirrorZ = value;
        }

        public float RatioX
        {
            get => _ratioX;
            set => _ratioX = value;
        }

        public float RatioY
        {
            get => _ratioY;
            set => _ratioY = value;
        }

        public float RatioZ
        {
            get => _ratioZ;
            set => _ratioZ = value;
        }

        protected override void Awake()
        {
            base.Awake();

            _originalPosition = _transform.position;
        }

        private void Update()
        {
            if(_mirrorTransform != null)
            {
                // For example, start x 0, target x 10 and ratio 0.5 give x 5. The lerp always
                // starts from the Awake position rather than the current one, so the result does
                // not creep over successive frames.
                _cachedVector.x = _mirrorX ? Mathf.Lerp( _originalPosition.x , _mirrorTransform.position.x , _ratioX ) : _transform.position.x;
                _cachedVector.y = _mirrorY ? Mathf.Lerp( _originalPosition.y , _mirrorTransform.position.y , _ratioY ) : _transform.position.y;
                _cachedVector.z = _mirrorZ ? Mathf.Lerp( _originalPosition.z , _mirrorTransform.position.z , _ratioZ ) : _transform.position.z;

                  _transform.position = _cachedVector;
            }
        }

        public void SetMirrorTarget( Transform mirrorTransform )
        {
            _mirrorTransform = mirrorTransform;
        }
    }
}
