// Stand-in for smaller parts of Unity's UnityEngine: AnimationCurve (evaluates for real), Gizmos (keeps
// its colour, draws nothing), GUI.Label/GUIStyle (keeps the frame's label texts, for the host), Event (the key presses the host
// sends), TouchScreenKeyboard (not supported on this platform), AssetBundle, AssetBundleManifest and
// Caching (Unity's bundle format can't be read here: a loaded bundle holds no assets).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Keys and AnimationCurve hold keys sorted by time and evaluate them with cubic Hermite
    /// interpolation. The rest keeps state for the host: a static queue of key events that Enqueue
    /// fills and PopEvent drains one at a time into the caller's Event, and a static list of loaded
    /// bundles that Unload and UnloadAllAssetBundles empty.
    /// </summary>
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys ?? new Keyframe[0]; Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set => m_Keys = value ?? new Keyframe[0]; }
        public int length => m_Keys.Length;
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            var slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        // Cubic Hermite between the surrounding keys; clamped before the first and after the last key.
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            var last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time, t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * k0.value + (t3 - 2 * t2 + t) * dt * k0.outTangent
                 + (-2 * t3 + 3 * t2) * k1.value + (t3 - t2) * dt * k1.inTangent;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// The draw calls in this stub have empty bodies, so nothing is drawn; in Unity they draw
        /// in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class GUIStyle { }

    // Partial: the UI part of the stand-in adds GUI.DrawTexture (it owns Texture).
    public partial class GUI
    {
        // The labels of this frame's OnGUI calls (Host.GuiLabels)
        internal static readonly List<string> s_Labels = new List<string>();
        public static void Label(Rect position, string text) => s_Labels.Add(text);
        public static void Label(Rect position, string text, GUIStyle style) => s_Labels.Add(text);
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public sealed class Event
    {
        static readonly Queue<Event> s_Queue = new Queue<Event>();
        public EventType rawType { get; set; }
        public EventType type { get => rawType; set => rawType = value; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public static Event current { get; private set; }

        // Queued by Host.PressKey / ReleaseKey.
        internal static void Enqueue(EventType type, KeyCode key)
        {
            char c = '\0';
            if (key >= KeyCode.A && key <= KeyCode.Z) c = (char)('a' + (key - KeyCode.A));
            else if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) c = (char)('0' + (key - KeyCode.Alpha0));
            else if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) c = (char)('0' + (key - KeyCode.Keypad0));
            else if (key == KeyCode.Space) c = ' ';
            else if (key == KeyCode.Return || key == KeyCode.KeypadEnter) c = '\n';
            // As Unity's keyboard events: the key's own, then, for a key that types, one with no key code carrying the character
            s_Queue.Enqueue(new Event { rawType = type, keyCode = key });
            if (type == EventType.KeyDown && c != '\0')
            {
                s_Queue.Enqueue(new Event { rawType = type, keyCode = KeyCode.None, character = c });
            }
        }

        public static bool PopEvent(Event outEvent)
        {
            if (s_Queue.Count == 0) return false;
            var e = s_Queue.Dequeue();
            outEvent.rawType = e.rawType; outEvent.keyCode = e.keyCode; outEvent.character = e.character;
            current = outEvent;
            return true;
        }
    }

    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }
        public static bool isSupported => false;
        public static bool hideInput { get; set; }
        public string text { get; set; }
        public bool active { get; set; }
        public int characterLimit { get; set; }
        public Status status { get; private set; } = Status.LostFocus;
        TouchScreenKeyboard(string text) { this.text = text; }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) => new TouchScreenKeyboard(text);
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        AssetBundle() { }
        public bool isStreamedSceneAssetBundle => false;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            // The bytes are ignored, so any input, even empty, gives a bundle with no assets.
            // Unity parses the data and returns null when it is not a valid bundle.
            var b = new AssetBundle();
            s_Loaded.Add(b);
            return b;
        }
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
        public bool Contains(string name) => false;
        public string[] GetAllAssetNames() => new string[0];
        public string[] GetAllScenePaths() => new string[0];
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object => AssetBundleRequest.Done();
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => AssetBundleRequest.Done();
        public T LoadAsset<T>(string name) where T : Object => null;
        public void Unload(bool unloadAllLoadedObjects) { s_Loaded.Remove(this); m_Destroyed = true; }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects); }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset => null;
        public Object[] allAssets { get; private set; } = new Object[0];
        internal static AssetBundleRequest Done() { var r = new AssetBundleRequest(); r.Complete(); return r; }
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() => new string[0];
        public string[] GetAllDependencies(string assetBundleName) => new string[0];
        public Hash128 GetAssetBundleHash(string assetBundleName) => default;
    }

    public sealed class Caching
    {
        public static void GetAllCachePaths(List<string> cachePaths)
        {
            cachePaths.Clear();
            cachePaths.Add(Path.Combine(Host.PersistentDataPath, "Cache"));
        }
        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash) => true;
        /// <summary>
        /// Nothing is deleted here before true is returned, unlike Unity, which clears the cached
        /// bundles.
        /// </summary>
        public static bool ClearCache() => true;
    }
}
