using UnityEngine;

namespace Source.Game.Graphics
{
    public class ToggleDepthOfField : MonoBehaviour
    {
        public Camera _mainCamera;
        public Camera _depthOfFieldCamera;
        public bool _enableDepthOfField;

        /// <summary>
        /// Applied only once in Awake. Changing _enableDepthOfField later has no effect.
        /// </summary>
        private void Awake()
        {
            if (_mainCamera != null && _depthOfFieldCamera != null)
            {
                // With DOF enabled, the main camera clears only depth, so the DOF camera's image
                // stays visible behind it.
                _mainCamera.clearFlags = _enableDepthOfField ? CameraClearFlags.Depth : CameraClearFlags.SolidColor;
                _mainCamera.backgroundColor = Color.black;
                _depthOfFieldCamera.gameObject.SetActive(_enableDepthOfField);

                // If we enable DOF, we need to move the background objects out so main camera cant see them 
                // because the DOF camera will render them
                if (_enableDepthOfField)
                {
                    _mainCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Background"));
                }
                else
                {
                    // With DOF disabled, the DOF camera is inactive, so the main camera must draw
                    // Background itself again.
                    _mainCamera.cullingMask |= 1 << LayerMask.NameToLayer("Background");
                }
            }
        }

    }

}
