// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.ProCamera2DPanAndZoom: the player's pan and
// zoom of the camera. It keeps whether panning and zooming are allowed and the last zoom amount; the zoom
// comes from the mouse wheel of Unity's Input (a pinch has no source here).
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DPanAndZoom : BasePC2D
    {
        // Screen-height change per wheel step.
        private const float ZoomSpeed = 1f;

        public bool AllowPan = true;
        public bool AllowZoom = true;

        public float PreviousZoomAmount { get; private set; }

        public void TogglePan(bool value)
        {
            AllowPan = value;
        }

        // Forgets the gesture in progress.
        public void RefreshPanAndZoomState()
        {
            PreviousZoomAmount = 0f;
        }

        // This frame's change of the screen height asked by the player.
        public float AdjustSize(float deltaTime)
        {
            float zoomAmount = enabled && AllowZoom ? -Input.GetAxis("Mouse ScrollWheel") * ZoomSpeed : 0f;
            PreviousZoomAmount = zoomAmount;
            return zoomAmount;
        }
    }
}
