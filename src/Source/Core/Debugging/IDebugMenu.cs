using Source.Game.UI;

using UnityEngine;

namespace Source.Core.Debugging
{
    /// <summary>
    /// Debug Menu that can be halded within IDebugView
    /// </summary>
    public interface IDebugMenu : IDisplayable
    {
        /// <summary>
        /// UI string for debug menu, what the user will see for Button label
        /// </summary>
        string MenuItemName { get; }

        /// <summary>
        /// Flag to denote whether the given menu will be owned by Popup or not,
        /// Popups are freestanding, menus are widget-based under the panel, that is dismissed when a popup appears
        /// </summary>
        bool Popup { get; }

        /// <summary>
        /// Set Debug Menu Parents for the given menu,
        /// Popups will use Canvas Parent, Menus will user Panel Parents
        /// </summary>
        /// <param name="panelParent">Parent to attach widget-based menus</param>
        /// <param name="canvasParent">Parent to attach popup menus</param>
        void Configure(Transform panelParent, Transform canvasParent);
    }
}
