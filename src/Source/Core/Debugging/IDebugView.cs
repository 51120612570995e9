using Source.Game.UI;
using UnityEngine;

namespace Source.Core.Debugging
{
    /// <summary>
    /// Widget-Based Menu View for Debug Service to handle various debug menus, accessible from within the app 
    /// </summary>
    internal interface IDebugView : IDisplayable
    {
        /// <summary>
        /// Invoked when the quit button is pressed within the overall debug menu panel
        /// </summary>
        event UIPressedButtonHandler QuitButtonPressed;

        /// <summary>
        /// Add a menu item at the correct button index 
        /// </summary>
        /// <param name="name">Name of the debug menu item</param>
        /// <param name="item">Actual Menu item, Popup or Menu</param>
        void AddMenuItem(string name, DebugMenuItem item);

        /// <summary>
        /// Flag to represent whether the Debug Menu View is visible to access or not
        /// </summary>
        bool Accessible { get; set; }

        /// <summary>
        /// Display the given menu within the Debug View (and dismiss all others)
        /// </summary>
        /// <param name="menu">menu to append to the panel</param>
        void ShowMenu(IDebugMenu menu);

        /// <summary>
        /// Clear all menus within the debug menu panel
        /// </summary>
        void HideMenu();
    }
}
