/*
 * One pooled button for a debug script. Awake subscribes to the button's PointerDown, and each
 * press raises MenuItemPressed with the item itself, so one handler can serve every item. The
 * handler is removed again in OnDestroy. Configure sets the label and reparents the item when it
 * is taken from the pool.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Source.Core.Debugging;
using SBM.DependencyInjection.Factories;

namespace Source.Core.Debugging
{
    /// <summary>
    ///     A menu item for a debug script.
    /// </summary>
    public sealed class DebugMenuItem : MonoPoolable
    {
        public delegate void DebugMenuItemHandler(DebugMenuItem item);
        public event DebugMenuItemHandler MenuItemPressed;

        /// <summary>
        /// Kept apart from the label so Name still reports the title when the text reference is
        /// missing.
        /// </summary>
        private string              _title;
        [SerializeField] private PressedButton       _button;
        [SerializeField] private TextMeshProUGUI     _name;

        public string Name => _title;

        protected override void Awake()
        {
            base.Awake();

            // Add the on click listener.

            if (_button != null)
            {
                // PointerDown fires when the press starts, not when the pointer is released.
                _button.PointerDown += OnButtonClicked;
            }
            else
            {
                LogError("Button reference not set on GameObject: {0}", name);
            }

            if (_name == null)
            {
                LogError("Name reference not set on GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_button != null)
            {
                // Unsubscribes so the destroyed item no longer holds a handler on the button.
                _button.PointerDown -= OnButtonClicked;
            }
        }

        /// <summary>
        ///     Sets the name of the button.
        /// </summary>
        /// <param name="name">The name to display.</param>
        internal void UpdateName(string name)
        {
            if (_name != null)
            {
                _name.text = name;
            }

            // Set even when the label is missing, so Name and the visible text can differ only in
            // that case.
            _title = name;
        }

        internal void Configure(string name, Transform parent)
        {
            var transform = _transform;
            UpdateName(name);

            if (transform != null)
            {
                // worldPositionStays false keeps the item's local layout values under the new
                // parent.
                transform.SetParent(parent, false);
            }
        }

        //---------------------------------------------------------------------
        // Button Handlers
        //---------------------------------------------------------------------


        private void OnButtonClicked()
        {
            MenuItemPressed?.Invoke(this);
        }
    }
}
