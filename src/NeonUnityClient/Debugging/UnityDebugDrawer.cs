/*
 * Implements IDebugDrawer by passing each shape call on to Unity's Gizmos, so output only appears
 * while Gizmos drawing is active, such as inside an OnDrawGizmos callback. Each 2D coordinate
 * becomes a Vector3 with z left at 0.
 */
using Neon.Debug;
using UnityEngine;

namespace NeonUnityClient.Debugging
{
    public class UnityDebugDrawer : IDebugDrawer 
    {
        private static GUIStyle labelStyle = new GUIStyle();

        public void DrawBox(float posX, float posY, float sizeX, float sizeY)
        {
            Gizmos.DrawWireCube(new Vector3(posX, posY), new Vector3(sizeX, sizeY));
        }

        public void DrawCircle(float posX, float posY, float radius)
        {
            Gizmos.DrawWireSphere(new Vector3(posX, posY), radius);
        }

        public void DrawLabel(float posX, float posY, string label)
        {
        }

        public void DrawLine(float posX, float posY, float endX, float endY)
        {
            Gizmos.DrawLine(
                new Vector3(posX, posY),
                new Vector3(endX, endY));
        }

        public void DrawRay(float posX, float posY, float dirX, float dirY)
        {
            Gizmos.DrawRay(
                new Vector3(posX, posY),
                new Vector3(dirX, dirY));
        }

        /// <summary>
        /// Gizmos.color is shared state, so the colour set here applies to every later box, circle,
        /// line and ray until SetColor is called again.
        /// </summary>
        public void SetColor(float r, float g, float b, float a)
        {
            Gizmos.color = new Color(r, g, b, a);
        }
    }
}
