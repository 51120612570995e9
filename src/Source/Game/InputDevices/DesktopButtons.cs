/*
 * Serializable set of nine keyboard or mouse bindings, one per desktop action. InputDeviceSettings
 * keeps one as an asset field, and DesktopInputDevice reads its Key values each tick to poll
 * input.
 */
using System;
using UnityEngine;

namespace Source.Game.InputDevices
{
    [Serializable]
    public class DesktopButtons
    {
        /// <summary>
        /// Private fields marked SerializeField let Unity save them with the owning asset or
        /// settings object. The public setters let bindings be changed at runtime without touching
        /// the serialized names.
        /// </summary>
        [SerializeField] private Key _moveUp;
        [SerializeField] private Key _moveLeft;
        [SerializeField] private Key _moveRight;
        [SerializeField] private Key _usePerk;
        [SerializeField] private Key _switchWeapons;
        [SerializeField] private Key _fire;
        [SerializeField] private Key _dodge;
        [SerializeField] private Key _menu;
        [SerializeField] private Key _select;

        /// <summary>
        /// Each property gives plain read and write access to its field, so rebinding is just
        /// assigning a new Key.
        /// </summary>
        public Key MoveLeft
        {
            get { return _moveLeft; }
            set { _moveLeft = value; }
        }

        public Key MoveRight
        {
            get { return _moveRight; }
            set { _moveRight = value; }
        }

        public Key MoveUp
        {
            get { return _moveUp; }
            set { _moveUp = value; }
        }

        public Key UsePerk
        {
            get { return _usePerk; }
            set { _usePerk = value; }
        }

        public Key SwitchWeapons
        {
            get { return _switchWeapons; }
            set { _switchWeapons = value; }
        }

        public Key Fire
        {
            get { return _fire; }
            set { _fire = value; }
        }

        public Key Dodge
        {
            get { return _dodge; }
            set { _dodge = value; }
        }

        public Key Menu
        {
            get { return _menu; }
            set { _menu = value; }
        }

        public Key Select
        {
            get { return _select; }
            set { _select = value; }
        }
    }
}
