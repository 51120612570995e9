// Stand-in for Unity's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode).
// THE HOST'S PART (no Unity API names it): SceneManager.RegisterSceneBuilder(name, builder) tells the
// stand-in how to build a scene's objects; LoadScene/LoadSceneAsync then, at the start of the next frame
// (Host.RunFrame), unload the scene(s) being replaced (objects not marked DontDestroyOnLoad are destroyed),
// make the new scene active, run its builder (the objects it creates belong to that scene; their Awake
// and OnEnable run once the builder has returned, so it can fill their fields first), fire sceneLoaded. As in
// Unity, a scene that LoadSceneAsync loads additively is in the scene list (sceneCount, GetSceneAt) at once,
// not loaded until then.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal int handle => m_Handle;
        public string name => SceneManager.s_Names.TryGetValue(m_Handle, out var n) ? n : null;
        public bool isLoaded => SceneManager.s_Loaded.Contains(m_Handle);
        public int buildIndex => -1;
        public bool IsValid() => m_Handle != 0 && SceneManager.s_Names.ContainsKey(m_Handle);
        public int rootCount => Engine.Roots(m_Handle).Count;
        public GameObject[] GetRootGameObjects() => Engine.Roots(m_Handle).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public class SceneManager
    {
        internal static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        internal static readonly List<int> s_Loaded = new List<int>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op, bool unload)> s_Pending = new List<(string, LoadSceneMode, AsyncOperation, bool)>();
        // As in Unity, a scene being loaded additively is in the scene list already (not loaded yet)
        static readonly List<(AsyncOperation op, int handle)> s_Loading = new List<(AsyncOperation, int)>();
        static int s_NextHandle = 1;
        static int s_Active;
        internal static readonly int DontDestroyOnLoadHandle;

        static SceneManager()
        {
            DontDestroyOnLoadHandle = NewScene("DontDestroyOnLoad");
            s_Active = NewScene("Untitled");
            s_Loaded.Add(s_Active);
        }

        static int NewScene(string name)
        {
            var h = s_NextHandle++;
            s_Names[h] = name;
            return h;
        }

        internal static int ActiveHandle => s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // ---- the host's part ----
        /// <summary>Registers the code that builds the objects of the named scene (the host's part).</summary>
        public static void RegisterSceneBuilder(string sceneName, Action builder) => s_Builders[sceneName] = builder;

        // ---- Unity API ----
        public static int sceneCount => s_Loaded.Count + s_Loading.Count;
        public static Scene GetActiveScene() => new Scene(s_Active);
        public static Scene GetSceneAt(int index) => new Scene(index < s_Loaded.Count ? s_Loaded[index] : s_Loading[index - s_Loaded.Count].handle);
        public static Scene GetSceneByName(string name)
        {
            foreach (var h in s_Loaded) if (s_Names[h] == name) return new Scene(h);
            return default;
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = s_Active;
            s_Active = scene.handle;
            if (old != s_Active) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }
        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            foreach (var go in Engine.Roots(sourceScene.handle)) go.m_Scene = destinationScene.handle;
            Unload(sourceScene.handle);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.transform.root.gameObject.m_Scene = scene.handle;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => s_Pending.Add((sceneName, mode, null, false));
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_Pending.Add((sceneName, mode, op, false));
            if (mode == LoadSceneMode.Additive) s_Loading.Add((op, NewScene(sceneName)));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            s_Pending.Add((sceneName, LoadSceneMode.Additive, op, true));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);

        // Runs the loads and unloads asked for since the last frame (called at the start of each frame).
        internal static void ProcessPending()
        {
            var list = s_Pending.ToArray();
            foreach (var p in list)
            {
                if (p.op != null && !p.op.allowSceneActivation && !p.unload) { p.op.progress = 0.9f; continue; }
                s_Pending.Remove(p);
                if (p.unload)
                {
                    var s = GetSceneByName(p.name);
                    if (s.IsValid()) Unload(s.handle);
                    else Debug.LogError($"Scene '{p.name}' is not loaded and can't be unloaded");
                    p.op?.Complete();
                    continue;
                }
                int loading = s_Loading.FindIndex(l => l.op == p.op && p.op != null);
                int reserved = loading >= 0 ? s_Loading[loading].handle : 0;
                if (loading >= 0) s_Loading.RemoveAt(loading);
                if (!s_Builders.TryGetValue(p.name, out var builder))
                {
                    Debug.LogError($"Scene '{p.name}' couldn't be loaded because no scene builder is registered for it (SceneManager.RegisterSceneBuilder)");
                    p.op?.Complete();
                    continue;
                }
                if (p.mode == LoadSceneMode.Single)
                    foreach (var h in s_Loaded.ToArray()) Unload(h);
                var handle = reserved != 0 ? reserved : NewScene(p.name);
                s_Loaded.Add(handle);
                var previous = s_Active;
                if (p.mode == LoadSceneMode.Single || s_Loaded.Count == 1) s_Active = handle;
                // objects made while the builder runs belong to the new scene
                var keepActive = s_Active;
                s_Active = handle;
                Engine.s_Loading++;
                try { builder(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { Engine.s_Loading--; }
                s_Active = keepActive;
                // Awake and OnEnable once the whole scene is made
                foreach (var root in Engine.Roots(handle)) Engine.Activate(root);
                Time.LevelLoaded();
                if (previous != s_Active && s_Names.ContainsKey(previous)) activeSceneChanged?.Invoke(new Scene(previous), new Scene(s_Active));
                p.op?.Complete();
                sceneLoaded?.Invoke(new Scene(handle), p.mode);
            }
        }

        static void Unload(int handle)
        {
            if (!s_Loaded.Remove(handle)) return;
            foreach (var go in Engine.Roots(handle)) Engine.DestroyNow(go);
            if (s_Active == handle) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : 0;
            sceneUnloaded?.Invoke(new Scene(handle));
        }
    }
}
