/*
 * Collects the T buttons under this object on Awake, including inactive ones, and listens to their
 * presses. Start picks the first active button unless one was already chosen. Presses and code
 * both go through Select, which sets the others to their plain look before highlighting the chosen
 * one. OnDestroy unsubscribes and clears all state.
 */
using System;
using SBM;

namespace Source.Core.UI
{
    /// <summary>
    /// A row of selection buttons (tabs) below this object, of which one is selected at a time.
    /// Pressing a button selects it, deselects the others and raises <see cref="Selected"/>.
    /// </summary>
    public abstract class SelectionScrollView<T> : SBMBehaviour where T : SelectionButton
    {
        /// <summary>
        /// Starts empty, so Select and OnDestroy loop over nothing if called before Awake.
        /// </summary>
        private T[] _buttons = new T[0];

        public event Action<T> Selected;

        public T SelectedButton { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // The true argument includes inactive children; the set is fixed here, so buttons
            // added later are not tracked.
            _buttons = GetComponentsInChildren<T>(true);
            foreach (T button in _buttons)
            {
                button.ButtonPressed += OnButtonPressed;
            }
        }

        protected virtual void Start()
        {
            // If every button is inactive, nothing is selected.
            T first = Array.Find(_buttons, button => button.gameObject.activeInHierarchy);
            // A Select made by another script before Start is kept.
            if (SelectedButton == null && first != null)
            {
                Select(first);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            foreach (T button in _buttons)
            {
                if (button != null)
                {
                    button.ButtonPressed -= OnButtonPressed;
                }
            }

            _buttons = new T[0];
            SelectedButton = null;
            // Clearing the event also drops every outside subscriber.
            Selected = null;
        }

        /// <summary>
        /// Selects the given button and deselects all others.
        /// </summary>
        public void Select(T selected)
        {
            foreach (T button in _buttons)
            {
                // Compared by reference; the chosen button is skipped here so it only ever
                // receives the highlight.
                if (button != selected)
                {
                    UpdateSelection(button, false);
                }
            }

            SelectedButton = selected;
            UpdateSelection(selected);
            // Raised even when the button was already selected, e.g. on a second press of the same
            // tab.
            Selected?.Invoke(selected);
        }

        protected virtual void UpdateSelection(T button, bool enabled = true)
        {
            if (enabled)
            {
                button.Select();
            }
            else
            {
                button.Deselect();
            }
        }

        private void OnButtonPressed(SelectionButton button)
        {
            // A pressed button that is not a T is ignored.
            if (button is T selected)
            {
                Select(selected);
            }
        }
    }
}
