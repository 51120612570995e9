// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.Utils: the one helper the game's camera calls,
// the size of the camera's view in world units at a distance from it.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public static class Utils
    {
        public static Vector2 GetScreenSizeInWorldCoords(Camera gameCamera, float distance = 10f)
        {
            float height = gameCamera.orthographic
                ? 2f * gameCamera.orthographicSize
                : 2f * distance * Mathf.Tan(gameCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(height * gameCamera.aspect, height);
        }
    }
}
