/*
 * Collects a numeric code into a row of entry cells, one character per cell, and raises Selected,
 * Deselected and Changed as focus and contents change. Clicking any cell empties the code, makes
 * this object the event system's selection and, on touch devices, opens a number-pad keyboard
 * whose text is copied into the buffer every LateUpdate. Without touch support, key-down events
 * are popped while the object is selected and applied one at a time. Both paths write to the
 * shared character buffer and cursor index, repaint the cells, and either move the highlight to
 * the cursor or drop focus once the cursor passes the last cell.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.UI.Login
{
    public sealed class VerifyCode : SBM.SBMBehaviour, IUpdateSelectedHandler, IDeselectHandler
    {
        public delegate void VerifyCodeHandler();

        [SerializeField]
        private VerifyCodeEntry[] _fields = default;

        /// <summary>
        /// One slot per entry cell, allocated in Awake. A space marks an empty slot, and Text
        /// strips spaces out.
        /// </summary>
        private char[] _chars = default;

        /// <summary>
        /// Non-null only while a keyboard opened by Select is in use; HandleTouchKeyboardInput does
        /// nothing while it is null.
        /// </summary>
        private TouchScreenKeyboard _openKeyboard = default;
        /// <summary>
        /// Last keyboard text seen, so the buffer is rebuilt only when the keyboard text differs
        /// from it. It is also the starting text for a newly opened keyboard.
        /// </summary>
        private string _prevText = default;
        /// <summary>
        /// Reused as the target that Event.PopEvent fills for each queued event.
        /// </summary>
        private Event _processingEvent = default;
        private bool _focused = default;
        /// <summary>
        /// Cursor: the slot the next digit goes into, which equals the count of filled slots. A
        /// value outside 0 to length-1 means input is finished and leads to Deselect.
        /// </summary>
        private int _index = default;

        public event VerifyCodeHandler Selected = default;
        public event VerifyCodeHandler Deselected = default;
        public event VerifyCodeHandler Changed = default;

        public string Text
        {
            get
            {
                // Only the entered digits remain; for example, the buffer ['1','2',' ',' '] gives
                // "12".
                return string.Concat(_chars).Replace(" ", string.Empty);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _chars = new char[_fields.Length];
            _processingEvent = new Event();

            for (int i = 0; i < _fields.Length; ++i)
            {
                _fields[i].Clicked += OnEntryClicked;
            }

            // -1 matches no cell, so every entry starts without a highlight.
            FocusCharacter(-1);
        }

        private void OnEnable()
        {
            // Each enable starts from an empty code and forgets the last keyboard text.
            Clear();
        }

        private void LateUpdate()
        {
            HandleTouchKeyboardInput();
        }

        public void Clear()
        {
            _prevText = string.Empty;

            for (int i = 0; i < _chars.Length; ++i)
            {
                _chars[i] = ' ';
            }

            UpdateTextFields();
        }

        private void HandleTouchKeyboardInput()
        {
            if (_openKeyboard == null)
            {
                return;
            }

            if (_prevText != _openKeyboard.text)
            {
                _prevText = _openKeyboard.text;

                // Select sets characterLimit to the cell count; any longer text is logged, and
                // only as many characters as there are cells are copied below.
                if (_prevText.Length > _chars.Length)
                {
                    _logger.LogError("Text limit was not respected, length: " + _prevText.Length);
                }

                int max = Mathf.Min(_prevText.Length, _chars.Length);

                for (int i = 0; i < max; ++i)
                {
                    _chars[i] = _openKeyboard.text[i];
                }

                // Slots past the keyboard text are blanked so that deleting on the keyboard
                // empties cells; text "123" with 6 cells leaves slots 3 to 5 as spaces.
                for (int i = max; i < _chars.Length; ++i)
                {
                    _chars[i] = ' ';
                }

                // The cursor follows the text length. With 6 cells, "123" moves the highlight to
                // slot 3, while "123456" gives index 6, which is out of range and ends input.
                _index = _prevText.Length;

                if (this.InRange(_chars, _index))
                {
                    FocusCharacter(_index);
                }
                else
                {
                    Deselect();
                }

                UpdateTextFields();
            }

            // When the keyboard is closed or cancelled outside this control, focus ends and the
            // keyboard is released.
            if (_focused && _openKeyboard.status != TouchScreenKeyboard.Status.Visible)
            {
                FocusCharacter(-1);
                Deselect();
            }
        }

        /// <summary>
        /// Applies one key-down event to the buffer and returns true if it changed anything; the
        /// caller repaints the cells and moves the highlight.
        /// </summary>
        private bool ProcessHardKeyboardEvent(Event evt)
        {
            if (evt == null)
            {
                LogError("Trying to proccess a null event");
                return false;
            }

            bool updated = false;

            // Delete blanks the slot before the cursor and moves the cursor back onto it; at index
            // 0 nothing changes.
            if (evt.keyCode == KeyCode.Delete)
            {
                if (this.InRange(_chars, _index - 1))
                {
                    _index--;
                    _chars[_index] = ' ';
                    updated = true;
                }
            }
            else if (evt.keyCode == KeyCode.None)
            {
                // A key-down event with KeyCode.None carries a typed character. Only digits 0 to 9
                // are written at the cursor, which then advances.
                char key = evt.character;

                if (key >= '0' && key <= '9' && this.InRange(_chars, _index))
                {
                    _chars[_index] = key;
                    _index++;
                    updated = true;
                }
            }

            return updated;
        }

        /// <summary>
        /// Making this object the selection lets OnUpdateSelected receive updates. Select then
        /// chooses between touch keyboard input and IME input and raises Selected.
        /// </summary>
        private void Select()
        {
            if (EventSystem.current == null)
            {
                LogError("No useable event system");
                return;
            }

            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }

            if (TouchScreenKeyboard.isSupported)
            {
                // Hiding the keyboard's own input field leaves the cells as the only display of
                // the typed digits.
                TouchScreenKeyboard.hideInput = true;
                _openKeyboard = TouchScreenKeyboard.Open(_prevText, TouchScreenKeyboardType.NumberPad);
                _openKeyboard.characterLimit = _fields.Length;
            }
            else
            {
                Input.imeCompositionMode = IMECompositionMode.On;
            }

            _focused = true;
            Selected?.Invoke();
        }

        private void Deselect()
        {
            _focused = false;
            FocusCharacter(-1);

            // The keyboard is emptied and hidden, and the reference is dropped so that LateUpdate
            // stops polling it.
            if (_openKeyboard != null)
            {
                _openKeyboard.text = string.Empty;
                _openKeyboard.active = false;
                _openKeyboard = null;
            }

            Deselected?.Invoke();
        }

        /// <summary>
        /// Highlights only the cell whose index matches; -1 or any other out-of-range index clears
        /// every highlight.
        /// </summary>
        private void FocusCharacter(int index)
        {
            for (int i = 0; i < _fields.Length; ++i)
            {
                _fields[i].SetFocus(index == i);
            }
        }

        /// <summary>
        /// Copies each slot into its cell, so empty slots show a space, then raises Changed.
        /// </summary>
        private void UpdateTextFields()
        {
            for (int i = 0; i < _chars.Length; ++i)
            {
                _fields[i].Text = _chars[i].ToString();
            }

            Changed?.Invoke();
        }

        /// <summary>
        /// Compares entries by reference and returns the matching position, or -1 when the entry is
        /// not one of the cells.
        /// </summary>
        private int GetIndex(VerifyCodeEntry entry)
        {
            int index = -1;
            for (int i = 0; i < _fields.Length; ++i)
            {
                if (entry == _fields[i])
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// False for a null array or any index outside 0 to Length-1. Callers use it to choose
        /// between moving the highlight and ending input.
        /// </summary>
        private bool InRange<T>(T[] arr, int index)
        {
            return arr != null && index >= 0 && index < arr.Length;
        }

        #region Event Handlers

        //-----------------------------------------------------------------------------------------
        public void OnUpdateSelected(BaseEventData eventData)
        {
            // Events are consumed only while this control holds focus.
            if (!_focused)
            {
                return;
            }

            if (eventData == null)
            {
                LogError("Trying to process a null eventData");
                return;
            }

            bool updated = false;

            // Drains every queued event in this update and applies only key-downs; updated records
            // whether any of them changed the buffer.
            while (Event.PopEvent(_processingEvent))
            {
                if (_processingEvent.rawType == EventType.KeyDown)
                {
                    updated |= ProcessHardKeyboardEvent(_processingEvent);
                }
            }

            // The cells are repainted once after all events. Typing the sixth digit of a 6-cell
            // code sets the index to 6, which deselects.
            if (updated)
            {
                UpdateTextFields();

                if (this.InRange(_chars, _index))
                {
                    FocusCharacter(_index);
                }
                else
                {
                    Deselect();
                }
            }
        }

        //-----------------------------------------------------------------------------------------
        private void OnEntryClicked(VerifyCodeEntry entry)
        {
            if (EventSystem.current == null)
            {
                LogError("No useable event system");
                return;
            }

            // Every click restarts the code from the first cell, whichever cell was clicked.
            _index = 0;
            Clear();

            EventSystem.current.SetSelectedGameObject(gameObject);

            // Select is skipped while the control is already focused, so no second keyboard is
            // opened.
            if (!_focused)
            {
                Select();
            }

            FocusCharacter(_index);
        }

        //-----------------------------------------------------------------------------------------
        public void OnDeselect(BaseEventData eventData)
        {
            // For a deselection that does not come from a pointer, pointer is null; the entry
            // check then finds nothing and the control deselects.
            var pointer = eventData as PointerEventData;

            // Did I deselect onto one of the entries so it still counts as handling the input?
            bool foundOnOtherEntry = false;
            for (int i = 0; i < _fields.Length; ++i)
            {
                if (pointer != null && pointer.selectedObject == _fields[i])
                {
                    foundOnOtherEntry = true;
                    break;
                }
            }

            // Focus is also kept when the pointer press was on this object itself; in every other
            // case, input ends.
            if (!foundOnOtherEntry && (pointer == null || pointer.pointerPress != gameObject))
            {
                Deselect();
            }
        }

        #endregion
    }
}
