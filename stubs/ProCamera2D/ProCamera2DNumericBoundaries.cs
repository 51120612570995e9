// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.ProCamera2DNumericBoundaries: keeps the
// camera's view inside the set world boundaries (each side switchable); ProCamera2D applies it every frame.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DNumericBoundaries : BasePC2D
    {
        public bool UseNumericBoundaries = true;
        public bool UseTopBoundary = true;
        public bool UseBottomBoundary = true;
        public bool UseLeftBoundary = true;
        public bool UseRightBoundary = true;
        public float TopBoundary;
        public float BottomBoundary;
        public float LeftBoundary;
        public float RightBoundary;

        // The camera position closest to `position` whose view (screenSize, centred on it) stays within the
        // boundaries; a view larger than the space between two boundaries is centred between them.
        internal Vector2 Limit(Vector2 position, Vector2 screenSize)
        {
            if (!UseNumericBoundaries)
            {
                return position;
            }
            float x = Clamp(position.x, screenSize.x / 2f, UseLeftBoundary, LeftBoundary, UseRightBoundary, RightBoundary);
            float y = Clamp(position.y, screenSize.y / 2f, UseBottomBoundary, BottomBoundary, UseTopBoundary, TopBoundary);
            return new Vector2(x, y);
        }

        private static float Clamp(float value, float halfView, bool useLow, float low, bool useHigh, float high)
        {
            if (useLow && useHigh && high - low < halfView * 2f)
            {
                return (low + high) / 2f;
            }
            if (useLow && value - halfView < low)
            {
                value = low + halfView;
            }
            if (useHigh && value + halfView > high)
            {
                value = high - halfView;
            }
            return value;
        }
    }
}
