/*
 * A ProCamera2D post-mover that shifts the camera by a smoothed offset. Start registers it in the
 * camera's post-mover list and subscribes to the reset event. On each PostMove, while the
 * component is enabled, the offset given to SetOffset is scaled by the limits in Data, eased
 * toward with SmoothDamp, and passed to ProCamera2D.ApplyInfluence. OnReset zeroes the offset and
 * the smoothing state.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

namespace Source.Game.Cameras
{
    public sealed class CameraPositionInfluence : BasePC2D, IPostMover
    {
        public static string ExtensionName = "Generic Influence";

        private Vector2 _influence, _velocity;

        private Vector3 _targetOffset;
        private CameraInfluenceData _data;
        private int _pmOrder = 3000;

        public CameraInfluenceData Data
        {
            get => _data;
            set => _data = value;
        }

        private void Start()
        {
            ProCamera2D.Instance.AddPostMover( this );
            ProCamera2D.OnReset += OnReset;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ProCamera2D.RemovePostMover( this );
        }
        public override void OnReset()
        {
            _influence = Vector2.zero;
            _velocity = Vector2.zero;
            _targetOffset = Vector3.zero;
        }

        public void PostMove( float deltaTime )
        {
            if ( enabled )
            {
                ApplyInfluence( deltaTime );
            }
        }

        public int PMOrder
        {
            get => _pmOrder;
            set => _pmOrder = value;
        }

        public void SetOffset( Vector3 offset )
        {
            _targetOffset = offset;
        }

        private void ApplyInfluence( float deltaTime )
        {
            // Each axis is clamped to -1..1, so the offset works as a fraction of the maximum
            // influence. For example, x = 2.5 clamps to 1 and yields the full
            // MaxHorizontalInfluence, while x = -0.5 yields half of it in the negative direction.
            float horizontalInfluence = _targetOffset == Vector3.zero ? 0 : Mathf.Clamp( _targetOffset.x, -1f, 1f );
            float verticalInfluence = _targetOffset == Vector3.zero ? 0 : Mathf.Clamp( _targetOffset.y, -1f, 1f );
            float x = horizontalInfluence * _data.MaxHorizontalInfluence;
            float y = verticalInfluence * _data.MaxVerticalInfluence;
            // While the damping velocity is non-zero, the zoom-out smoothness is used as the
            // SmoothDamp time. Once it settles to zero, the zoom-in smoothness is used instead.
            float velocity = _velocity.magnitude > 0 ? _data.InfluenceSmoothnessZoomOut : _data.InfluenceSmoothnessZoomIn;
            
            _influence = Vector2.SmoothDamp( _influence, new Vector2( x, y ), ref _velocity, velocity, float.PositiveInfinity, deltaTime );
            ProCamera2D.ApplyInfluence( _influence );
        }
    }
}
