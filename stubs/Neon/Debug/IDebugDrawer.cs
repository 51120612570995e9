// Stand-in for the Neon engine's Neon.Debug.IDebugDrawer: where entities draw their debug overlay.
namespace Neon.Debug
{
    public interface IDebugDrawer
    {
        void DrawBox(float posX, float posY, float sizeX, float sizeY);
        void DrawCircle(float posX, float posY, float radius);
        void DrawLabel(float posX, float posY, string label);
        void DrawLine(float posX, float posY, float endX, float endY);
        void DrawRay(float posX, float posY, float dirX, float dirY);
        void SetColor(float r, float g, float b, float a);
    }
}
