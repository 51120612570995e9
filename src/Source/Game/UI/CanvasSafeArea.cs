/*
 * On Awake, fits the UI area to a full-height 16:9 column centred on the screen, which pillarboxes
 * wider screens. The column's pixel rect is converted into normalised anchors on the assigned
 * RectTransform.
 */
using UnityEngine;
using SBM;

namespace Source.Game.UI
{
    /// <summary>
    /// Handles the callibration of the rect transform on mobile platforms to ensure that
    /// safe areas are being used.
    /// </summary>
    [ExecuteInEditMode]
    public sealed class CanvasSafeArea : SBMBehaviour
    {
        [SerializeField]
        private bool _useIPhoneXSafeArea;

        [SerializeField]
        private bool _useAndroidSafeArea;

        [SerializeField]
        private RectTransform _uiArea;

        // Safe areas for mobile devices that have notches.
        private static readonly Rect IPhoneXSafeArea = new Rect(132, 0, 2172, 1125);

        // Target aspect ratio used by the game.
        private const float TargetAspectRatio = 1.7777778f;
        // Current Safe area bounds.
        private Rect _currentSafeArea;

        protected override void Awake()
        {
            base.Awake();
            CheckSafeArea();
        }

        private void CheckSafeArea()
        {
            Rect safeArea = Screen.safeArea;

            float screenWidth = (float)Screen.width;
            float screenHeight = (float)Screen.height;

            if (safeArea.width > screenWidth)
            {
                safeArea.width = screenWidth;
            }

            if (safeArea.height > screenHeight)
            {
                safeArea.height = screenHeight;
            }

            // This is the width that a 16:9 area would have at full screen height. It is capped at
            // the screen width, so screens narrower than 16:9 use their full width and get no
            // offset.
            float widthAdjustment = screenHeight * TargetAspectRatio;

            

            if (widthAdjustment > screenWidth)
            {
                widthAdjustment = screenWidth;
            }

            float remainder = screenWidth - widthAdjustment;
            float halfRemainder = remainder * 0.5f;

            // For example, on a 2436x1125 screen the width is 1125 * 1.7777778 = 2000. The
            // remainder is 436, so the column starts at x = 218, giving anchors of about 0.089 to
            // 0.911 across and 0 to 1 down.
            safeArea = new Rect((int)halfRemainder, 0, widthAdjustment, screenHeight);

            // The anchors are rewritten only when the rect differs from the last one applied. The
            // last rect is recorded only when a UI area is assigned.
            if (_currentSafeArea != safeArea)
            {

                if (_uiArea != null)
                {
                    Vector2 anchorMin = safeArea.position;
                    Vector2 anchorMax = (safeArea.position + safeArea.size);

                    anchorMin.x /= screenWidth;
                    anchorMin.y /= screenHeight;
                    anchorMax.x /= screenWidth;
                    anchorMax.y /= screenHeight;

                    _uiArea.anchorMin = anchorMin;
                    _uiArea.anchorMax = anchorMax;

                    _currentSafeArea = safeArea;
                }

            }
        }
    }
}
