// Stand-in for Unity's UnityEngine.Input, KeyCode, Touch and Cursor: the keys, buttons, axes and mouse
// position the host sets (Host.PressKey/ReleaseKey/SetAxis/MousePosition) for a frame, and the fingers it puts
// down, moves and lifts (Host.TouchDown/TouchMove/TouchUp): each frame reports them in the order they went down,
// with the phase of their change since the frame before (Began, Moved, Stationary, Ended).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the input the host writes between frames: Press and Release change the held set at
    /// once and queue the key, BeginFrame moves the queues into the down and up sets and rebuilds
    /// the touch array, and EndFrame empties down and up, so GetKeyDown and GetKeyUp are true only
    /// between those two calls. A key pressed and released before one BeginFrame is both down and
    /// up in that frame but not held.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PressedPending = new HashSet<KeyCode>(), s_ReleasedPending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        internal static void Press(KeyCode key) { s_Held.Add(key); s_PressedPending.Add(key); }
        internal static void Release(KeyCode key) { s_Held.Remove(key); s_ReleasedPending.Add(key); }
        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Down.UnionWith(s_PressedPending); s_PressedPending.Clear();
            s_Up.Clear(); s_Up.UnionWith(s_ReleasedPending); s_ReleasedPending.Clear();
            // A finger reported lifted is gone; the others report what changed since they were last reported
            s_Fingers.RemoveAll(f => f.Ended);
            s_Touches = new Touch[s_Fingers.Count];
            for (int i = 0; i < s_Fingers.Count; i++)
            {
                Finger f = s_Fingers[i];
                TouchPhase phase = !f.Reported ? TouchPhase.Began : f.Lifted ? TouchPhase.Ended : f.Position != f.Last ? TouchPhase.Moved : TouchPhase.Stationary;
                s_Touches[i] = new Touch { fingerId = f.Id, position = f.Position, deltaPosition = f.Reported ? f.Position - f.Last : Vector2.zero, phase = phase };
                f.Ended = phase == TouchPhase.Ended;
                f.Reported = true;
                f.Last = f.Position;
            }
        }

        sealed class Finger { public int Id; public Vector2 Position, Last; public bool Reported, Lifted, Ended; }
        static readonly List<Finger> s_Fingers = new List<Finger>();
        static Touch[] s_Touches = new Touch[0];
        static Finger Down(int fingerId) => s_Fingers.Find(f => f.Id == fingerId && !f.Lifted);

        // False when the finger is already down (TouchDown) or not down (TouchMove, TouchUp).
        internal static bool TouchDown(int fingerId, Vector2 position)
        {
            if (Down(fingerId) != null) return false;
            s_Fingers.Add(new Finger { Id = fingerId, Position = position });
            return true;
        }
        internal static bool TouchMove(int fingerId, Vector2 position)
        {
            var finger = Down(fingerId);
            if (finger != null) finger.Position = position;
            return finger != null;
        }
        internal static bool TouchUp(int fingerId)
        {
            var finger = Down(fingerId);
            if (finger != null) finger.Lifted = true;
            return finger != null;
        }
        internal static void EndFrame() { s_Down.Clear(); s_Up.Clear(); }

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount => s_Touches.Length;
        public static Touch GetTouch(int index) => index >= 0 && index < s_Touches.Length ? s_Touches[index] : throw new ArgumentException("Index out of bounds.");
        public static bool anyKey => s_Held.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis the host never set reads 0 here, whereas Unity throws ArgumentException for an
        /// axis name that is not set up; GetAxisRaw returns the same stored value, without the
        /// smoothing Unity applies to GetAxis.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
