// Stand-in for Unity UI Extensions' UnityEngine.UI.Extensions.UIPrimitiveBase and UILineRenderer: a UI
// graphic that draws line segments between the points of m_points (kept as state; no mesh is drawn here).

namespace UnityEngine.UI.Extensions
{
    public class UIPrimitiveBase : MaskableGraphic
    {
    }

    public class UILineRenderer : UIPrimitiveBase
    {
        public Vector2[] m_points;
    }
}
