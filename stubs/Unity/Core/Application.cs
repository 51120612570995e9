// Stand-in for Unity's UnityEngine.Application, Screen, QualitySettings, PlayerPrefs (in memory),
// Resources (objects the host registers, or files in Host.ResourcesFolder), LayerMask and SortingLayer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityStandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31,
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        // The player of the OS it runs on, unless the host sets another (Host.Platform)
        public static RuntimePlatform platform { get; internal set; } =
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string version { get; internal set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Any available network counts as local area here, so carrier data is never reported, as
        /// Unity can report on a phone.
        /// </summary>
        public static NetworkReachability internetReachability
            => NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        public static string persistentDataPath
        {
            get { var p = Host.PersistentDataPath; Directory.CreateDirectory(p); return p; }
        }
        public static string streamingAssetsPath => Path.Combine(Host.ResourcesFolder ?? Path.Combine(Path.GetTempPath(), "NorviRio"), "StreamingAssets");
        public static string dataPath => Host.ResourcesFolder ?? Path.Combine(Path.GetTempPath(), "NorviRio");
        /// <summary>
        /// Only logs the URL, where Unity opens it with the OS.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");
        // The URL the OS opened the player with, and the event Unity raises when the OS opens a URL while it runs
        public static string absoluteURL { get; private set; } = string.Empty;
        public static event Action<string> deepLinkActivated;
        internal static void ActivateDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }
        public static void Quit()
        {
            if (Host.QuitRequested) return;
            foreach (var o in Engine.FindObjects(typeof(MonoBehaviour), true).ToArray()) Engine.SendMessage(o, "OnApplicationQuit");
            Host.QuitRequested = true;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is 1920 x 1080 until SetResolution stores another size, always at 96 dpi and
        /// 60 Hz with the whole screen as safe area. Nothing is resized, preferredRefreshRate is
        /// ignored, and Unity would report the real display.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode;
        }
        public static void SetResolution(int width, int height, bool fullscreen)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);
    }

    public static class QualitySettings
    {
        public static int pixelLightCount { get; set; } = 4;
        public static int vSyncCount { get; set; } = 1;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        public static void SetInt(string key, int value) => s_Values[key] = value;
        public static int GetInt(string key, int defaultValue) => s_Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static void SetFloat(string key, float value) => s_Values[key] = value;
        public static float GetFloat(string key, float defaultValue) => s_Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static void SetString(string key, string value) => s_Values[key] = value;
        public static string GetString(string key, string defaultValue) => s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static void DeleteKey(string key) => s_Values.Remove(key);
        public static void DeleteAll() => s_Values.Clear();
        /// <summary>
        /// Save does nothing: values live only in memory and are gone when the process ends, where
        /// Unity's PlayerPrefs keep them on disk.
        /// </summary>
        public static void Save() { }
    }

    public static class Resources
    {
        // An object registered by the host under the path, else a file "<Host.ResourcesFolder>/<path>.*"
        // read into a T that has a constructor taking the file's text (TextAsset).
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (Host.s_Resources.TryGetValue(path, out var o) && Object.IsAlive(o) && systemTypeInstance.IsInstanceOfType(o)) return o;
            // A prefab loaded as one of its components gives that component
            if (o is GameObject prefab && Object.IsAlive(o) && typeof(Component).IsAssignableFrom(systemTypeInstance)) return prefab.GetComponent(systemTypeInstance);
            var folder = Host.ResourcesFolder;
            if (folder == null) return null;
            var dir = Path.GetDirectoryName(Path.Combine(folder, path));
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"));
            if (file == null) return null;
            var type = systemTypeInstance == typeof(Object) ? Type.GetType("UnityEngine.TextAsset") : systemTypeInstance;
            var ctor = type?.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            if (ctor == null) return null;
            var asset = (Object)ctor.Invoke(new object[] { File.ReadAllText(file) });
            asset.name = Path.GetFileName(path);
            Host.s_Resources[path] = asset;
            return asset;
        }
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
            => Engine.FindObjects(typeof(T), true, true).Concat(Host.s_Resources.Values.Where(o => Object.IsAlive(o) && o is T)).Distinct().Cast<T>().ToArray();
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public struct LayerMask
    {
        static readonly string[] s_Layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        // Built-in layers keep Unity's numbers; the project's own layers get the next free numbers by name.
        static readonly List<string> s_Named = new List<string>(s_Layers);
        /// <summary>
        /// An unknown name is given the next free layer number, up to 32, and GetMask does the
        /// same. Unity returns -1 for a layer the project does not define.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            var i = s_Named.IndexOf(layerName);
            if (i >= 0) return i;
            if (s_Named.Count >= 32) return -1;
            s_Named.Add(layerName);
            return s_Named.Count - 1;
        }
        public static string LayerToName(int layer) => layer >= 0 && layer < s_Named.Count ? s_Named[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };
        int m_Id;
        public int id => m_Id;
        public string name => m_Id >= 0 && m_Id < s_Names.Count ? s_Names[m_Id] : "";
        public int value => m_Id;
        public static SortingLayer[] layers => Enumerable.Range(0, s_Names.Count).Select(i => new SortingLayer { m_Id = i }).ToArray();
        // Sorting layers are named as the project asks for them.
        public static int NameToID(string name)
        {
            // Unknown names are added as new sorting layers, and id and value are both the layer's
            // place in the list. In Unity a sorting layer's id is a unique number apart from its
            // value, which is its order.
            var i = s_Names.IndexOf(name);
            if (i >= 0) return i;
            s_Names.Add(name);
            return s_Names.Count - 1;
        }
        public static string IDToName(int id) => id >= 0 && id < s_Names.Count ? s_Names[id] : "";
    }
}
