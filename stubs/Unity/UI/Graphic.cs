// Stand-in for Unity's UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage) and the
// canvas-side helpers (GraphicRaycaster, CanvasScaler, RectMask2D, layout). No pixels are drawn:
// the components keep their state (sprite, color, fill, material).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;

        private static Material defaultGraphicMaterial => s_DefaultMaterial ??= new Material(Shader.Find("UI/Default"));

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;

        /// <summary>
        /// Does nothing in this stub, whereas Unity's marks the layout, vertices and material for
        /// rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }

        /// <summary>Unity fills the graphic's mesh here; nothing is drawn in the stand-in.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { }
    }

    /// <summary>The vertices a graphic draws; the stand-in keeps none.</summary>
    public class VertexHelper
    {
        public void Clear() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        /// <summary>Unity hides the graphic when it lies outside clipRect; nothing is drawn here.</summary>
        public virtual void Cull(Rect clipRect, bool validRect) { }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
    }

    public class RawImage : MaskableGraphic { }

    /// <summary>Finds the raycast-target graphics under its canvas whose screen rectangle holds the pointer.</summary>
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            var corners = new Vector3[4];
            // Later siblings are drawn on top: walk backwards so the topmost comes first.
            for (int i = graphics.Length - 1, depth = 0; i >= 0; i--)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                g.rectTransform.GetWorldCorners(corners);
                Vector2 p = eventData.position;
                // Compares the pointer straight to the world corners, with no camera conversion
                // and no blocking or sort-order checks such as Unity's raycaster applies.
                if (p.x < corners[0].x || p.x > corners[2].x || p.y < corners[0].y || p.y > corners[2].y) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, distance = depth++ });
            }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }

    public class RectMask2D : UIBehaviour { }

    public abstract class LayoutGroup : UIBehaviour { }

    /// <summary>Lays its children out in a column; no layout is computed in the stand-in.</summary>
    public class VerticalLayoutGroup : LayoutGroup { }

    public class LayoutElement : UIBehaviour
    {
        public virtual float minHeight { get; set; } = -1f;
    }

    /// <summary>Lays its active children out in a row from its left edge, each as wide as its rectangle.</summary>
    public class HorizontalLayoutGroup : LayoutGroup
    {
        internal void Arrange()
        {
            var root = (RectTransform)transform;
            float x = root.rect.xMin;
            for (int i = 0; i < root.childCount; i++)
            {
                if (!(root.GetChild(i) is RectTransform child) || !child.gameObject.activeSelf) continue;
                Rect r = child.rect;
                child.localPosition = new Vector3(x + r.width * child.pivot.x, child.localPosition.y, child.localPosition.z);
                // No padding or spacing is added, unlike Unity's layout group.
                x += r.width;
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Unity recomputes child rectangles here; the stand-in lays out a horizontal layout group's row only.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot != null && layoutRoot.GetComponent<HorizontalLayoutGroup>() is HorizontalLayoutGroup row) row.Arrange();
        }
    }
}
