/*
 * Sets the canvas scaler to match height on screens wider than 16:9 and to match width otherwise,
 * once on Awake, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    /// <summary>
    /// Forces the canvas scaler matchWidthOrHeight to 1 or 0 based on
    /// ultra wide aspect ratios.
    /// </summary>
    [ExecuteInEditMode]
    public sealed class CanvasAspectRatio : MonoBehaviour
    {
        [SerializeField]
        private CanvasScaler _canvasScaler;

        private const float TargetAspectRatio = 1.7777778f;
        
        public CanvasAspectRatio()
        {
        }

		private void Awake()
		{
            CheckAspectRatio();
        }

        private void CheckAspectRatio()
        {
            if (_canvasScaler != null)
            {
                float currentAspectRatio = (float)Screen.width / (float)Screen.height;

                // For example, 2560x1080 gives about 2.37, which is above 1.78, so the scaler gets
                // 1. A 1600x1200 screen gives 1.33 and gets 0.
                if (currentAspectRatio > TargetAspectRatio)
                {
                    _canvasScaler.matchWidthOrHeight = 1;
                }
                else
                {
                    _canvasScaler.matchWidthOrHeight = 0;
                }
            }
        }
    }
}
