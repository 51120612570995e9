using UnityEngine;

namespace Source.Game.UI
{
    /// <summary>
    /// A struct, so assignment copies all three fields; changing a copy leaves the original
    /// unchanged.
    /// </summary>
    public struct PlacementData
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector3 offset3d;
    }

    /// <summary>
    /// Passes the element itself, so one handler can serve every list entry.
    /// </summary>
    public delegate void PressedHandler(IMaximizableListElement element);
    /// <summary>
    /// Implementers raise MaximizeToggled so listeners can react to SetMaximized changes.
    /// </summary>
    public interface IMaximizableListElement
    {
        event PressedHandler MaximizeToggled;

        /// <summary>
        /// Gets a flag indicating if the Entry's size is maximized (i.e., in the center of the view), or not.
        /// </summary>
        bool IsMaximized { get; }

        /// <summary>
        /// Sets the entry's maximized size.
        /// </summary>
        /// <param name="maximized">If set to <c>true</c> maximized.</param>
        void SetMaximized(bool maximized);
    }
}
