/*
 * Value type describing one pointer or touch event: position, finger index, start position, count,
 * time, the object under the pointer and whether a controller is connected. All fields are set by
 * the constructors and only read afterwards. Being a struct, it is copied on assignment.
 * default(InputEventData) holds zero vectors and numbers, a null PointerOver and false for the
 * controller flag.
 */
using UnityEngine;

namespace Source.Game.InputDevices
{
    public struct InputEventData
    {
        private Vector2 _position;
        private int _fingerIndex;
        private Vector2 _startPosition;
        private int _count;
        private float _time;
        private GameObject _pointerOver;
        private bool _controllerConnected;

        /// <summary>
        /// This shorter constructor chains to the full one with Vector2.zero as the start position.
        /// </summary>
        public InputEventData(Vector2 position, int fingerIndex, int count, float time, GameObject pointerObject, 
            bool controllerConnected = false) :
            this(position, fingerIndex, Vector2.zero, count, time, pointerObject, controllerConnected)
        {
        }

        public InputEventData(Vector2 position, int fingerIndex, Vector2 startPosition, int count, float time,
            GameObject pointerObject, bool controllerConnected = false)
        {
            _position = position;
            _fingerIndex = fingerIndex;
            _startPosition = startPosition;
            _count = count;
            _time = time;
            _pointerOver = pointerObject;
            _controllerConnected = controllerConnected;
        }

        public Vector2 Position
        {
            get { return _position; }
        }

        public int FingerIndex
        {
            get { return _fingerIndex; }
        }

        public Vector2 StartPosition
        {
            get { return _startPosition; }
        }

        public int Count
        {
            get { return _count; }
        }

        public float Time
        {
            get { return _time; }
        }

        public GameObject PointerOver
        {
            get { return _pointerOver; }
        }

        public bool ControllerConnected
        {
            get { return _controllerConnected; }
        }

        /// <summary>
        /// ToString lists every field except the controller flag.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Position: {0} FingerIndex: {1} StartPosition: {2} Count: {3} Time: {4} PointerOver: {5}", 
                _position,
                _fingerIndex,
                _startPosition,
                _count,
                _time,
                _pointerOver);
        }
    }
}
