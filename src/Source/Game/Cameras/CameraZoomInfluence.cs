/*
 * A ProCamera2D size-delta changer that eases the camera's world-space screen height toward a
 * target chosen from a magnitude. SetMagnitude stores the magnitude and marks the component dirty.
 * On the next AdjustSize call, if the component is enabled, the magnitude is remapped using
 * MinScreenHeight and MaxScreenHeight, smooth-damped toward, and added to the delta it was given;
 * then the dirty flag is cleared. Start registers with the camera only when one is present, and
 * OnReset zeroes all smoothing state.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

namespace Source.Game.Cameras
{
    public sealed class CameraZoomInfluence : BasePC2D, ISizeDeltaChanger
    {
        public static string ExtensionName = "Magnitude Based Zoom";
        public float ZoomInSmoothness = 1f;
        public float ZoomOutSmoothness = 1f;

        public float MinScreenHeight = 20f;
        public float MaxScreenHeight = 30f;

        private float _zoomVelocity;
        private float _magnitude;
        private float _previousCamSize;
        private bool _isDirty;

        private int _sdcOrder = 1000;

        private void Start()
        {
            if ( ProCamera2D == null )
            {
                return;
            }
            ProCamera2D.AddSizeDeltaChanger(this);
            ProCamera2D.OnReset += OnReset;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ProCamera2D.RemoveSizeDeltaChanger(this);
        }

        public float AdjustSize( float deltaTime, float originalDelta )
        {
            // Without a fresh SetMagnitude the incoming delta passes through unchanged, so the
            // zoom only moves on frames that follow a new magnitude.
            if ( !enabled || !_isDirty )
            {
                return originalDelta;
            }

            // If the screen height has not changed since the last adjustment, leftover velocity is
            // discarded so SmoothDamp restarts from rest.
            if ( _previousCamSize == ProCamera2D.ScreenSizeInWorldCoordinates.y )
            {
                _zoomVelocity = 0;
            }

            float currentSize = ProCamera2D.ScreenSizeInWorldCoordinates.y;
            float targetSize = _magnitude.Remap( 0f, 1f, MinScreenHeight,MaxScreenHeight);
            // A target below the current height means zooming in, so ZoomInSmoothness sets the
            // damping time; otherwise ZoomOutSmoothness does.
            float zoomSmoothness = targetSize < currentSize ? ZoomInSmoothness : ZoomOutSmoothness;
            float newCamSize = Mathf.SmoothDamp( currentSize, targetSize, ref _zoomVelocity, zoomSmoothness,
                                                 float.PositiveInfinity, deltaTime );
            float delta = newCamSize - currentSize;

            _previousCamSize = ProCamera2D.ScreenSizeInWorldCoordinates.y;

            _isDirty = false;

            // Only the smoothed step is added, so whatever other size-delta changers put into
            // originalDelta is kept.
            return originalDelta + delta;
        }

        public int SDCOrder
        {
            get => _sdcOrder;
            set => _sdcOrder = value;
        }

        public override void OnReset()
        {
            _zoomVelocity = 0f;
            _isDirty = false;
            _magnitude = 0f;
            _previousCamSize = 0f;
        }

        public void SetMagnitude( float magnitude )
        {
            _isDirty = true;
            _magnitude = magnitude;
        }
    }
}
