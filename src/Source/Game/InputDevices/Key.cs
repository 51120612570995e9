/*
 * A single input binding that is either a KeyCode or one direction of the mouse scroll wheel.
 * GetKey, GetKeyDown and GetKeyUp OR the Unity key query with the scroll check, so either source
 * can trigger the binding. Only _button carries SerializeField; the scroll flags are plain private
 * fields, so Unity serialization does not store them.
 */
using System;
using UnityEngine;

namespace Source.Game.InputDevices
{
    [Serializable]
    public class Key : IEquatable<Key>
    {
        /// <summary>
        /// The axis name passed to Input.GetAxis to read the scroll wheel.
        /// </summary>
        public static readonly string MouseScroll = "Mouse ScrollWheel";
        private bool _mouseScrollWheel;
        private bool _mouseScrollUpDirection;
        /// <summary>
        /// Remembers whether scrolling was seen on the previous GetKeyUp call, so the end of a
        /// scroll can be detected.
        /// </summary>
        private bool _mouseScrollWasActive;

        [SerializeField] private KeyCode _button;

        public Key(KeyCode input)
        {
            _button = input;
            _mouseScrollWheel = false;
            _mouseScrollUpDirection = false;
        }

        /// <summary>
        /// The scroll constructor sets the button to KeyCode.None.
        /// </summary>
        public Key(bool mouseScroll, bool upDirection)
        {
            _button = KeyCode.None;
            _mouseScrollWheel = mouseScroll;
            _mouseScrollUpDirection = upDirection;
        }

        public KeyCode Button
        {
            get { return _button; }
            set { _button = value; }
        }

        public bool MouseScrollWheel
        {
            get { return _mouseScrollWheel; }
            set { _mouseScrollWheel = value; }
        }

        public bool MouseScrollUpDirection
        {
            get { return _mouseScrollUpDirection; }
            set { _mouseScrollUpDirection = value; }
        }

        /// <summary>
        /// Equality compares the KeyCode and both scroll flags; two bindings with the same key but
        /// different scroll settings are not equal.
        /// </summary>
        public bool Equals(Key other)
        {
            return _button == other.Button && _mouseScrollWheel == other.MouseScrollWheel &&
                   _mouseScrollUpDirection == other._mouseScrollUpDirection;
        }

        public override bool Equals(object obj)
        {
            Key inputButton = obj as Key;
            bool result = false;

            if (inputButton != null)
            {
                result = Equals(inputButton);
            }

            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// With scroll binding enabled, this is true when the axis moves in the bound direction.
        /// For example, axis 0.1 with up gives true, axis -0.1 with down gives true, and axis 0
        /// gives false. GetKey and GetKeyDown both use it, so a scroll binding reads the same way
        /// for held and pressed checks.
        /// </summary>
        private bool GetMouseScrollDown()
        {
            bool result = false;

            if (_mouseScrollWheel == true)
            {
                float value = Input.GetAxis(MouseScroll);
                result = (value > 0 && _mouseScrollUpDirection == true) ||
                         (_mouseScrollUpDirection == false && value < 0);
            }

            return result;
        }

        /// <summary>
        /// This is true on the first call after scrolling stops. It updates _mouseScrollWasActive
        /// on every call, so its result depends on being called once per frame.
        /// </summary>
        private bool GetMouseScrollUp()
        {
            bool result = false;

            if (_mouseScrollWheel == true)
            {
                bool scrolling = GetMouseScrollDown();
                result = _mouseScrollWasActive && !scrolling;
                _mouseScrollWasActive = scrolling;
            }

            return result;
        }

        public bool GetKeyDown()
        {
            return Input.GetKeyDown(Button) || GetMouseScrollDown();
        }

        public bool GetKey()
        {
            return Input.GetKey(Button) || GetMouseScrollDown();
        }

        public bool GetKeyUp()
        {
            return Input.GetKeyUp(Button) || GetMouseScrollUp();
        }
    }
}
