using UnityEngine;
using UnityEngine.UI;

namespace Source.Game
{
    /// <summary>
    /// SBM's extension methods on Unity types, used across Source.Game.
    /// </summary>
    public static class SBMUnityExtensions
    {
        /// <summary>
        /// Shows or hides a canvas group: opaque and accepting input, or transparent and ignoring it.
        /// </summary>
        public static void Display(this CanvasGroup canvasGroup, bool show)
        {
            canvasGroup.alpha = show ? 1f : 0f;
            canvasGroup.interactable = show;
            canvasGroup.blocksRaycasts = show;
        }

        /// <summary>
        /// Sets the alpha of the graphic's colour, keeping red, green and blue.
        /// </summary>
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        /// <summary>
        /// Sets the alpha of the renderer's colour, keeping red, green and blue.
        /// </summary>
        public static void SetAlpha(this SpriteRenderer renderer, float alpha)
        {
            Color color = renderer.color;
            color.a = alpha;
            renderer.color = color;
        }

        /// <summary>
        /// Puts the transform back to its parent's origin: no offset, no rotation, unit scale.
        /// </summary>
        public static void Reset(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Attaches the transform under <paramref name="parent"/>, keeping its local position, rotation and scale.
        /// </summary>
        public static void Parent(this Transform transform, Transform parent)
        {
            transform.SetParent(parent, false);
        }

        /// <summary>
        /// Moves the object and all its descendants to <paramref name="layer"/>.
        /// </summary>
        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetLayerRecursively(layer);
            }
        }

        /// <summary>
        /// True when the value is zero, give or take float precision.
        /// </summary>
        public static bool IsZero(this float value)
        {
            return Mathf.Approximately(value, 0f);
        }

        /// <summary>
        /// Maps the value from the range [from1, to1] onto [from2, to2], linearly and without clamping.
        /// </summary>
        public static float Remap(this float value, float from1, float to1, float from2, float to2)
        {
            return from2 + (value - from1) * (to2 - from2) / (to1 - from1);
        }
    }
}
