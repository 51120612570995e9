using UnityEngine.UI;

namespace Source.Core.UI
{
    /// <summary>
    /// A graphic that draws nothing: it only makes its rectangle a raycast target, so an invisible area
    /// receives pointer events.
    /// </summary>
    public class EmptyGraphic : Graphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // An empty mesh draws nothing, but the Graphic still takes part in raycasts.
            vh.Clear();
        }
    }
}
