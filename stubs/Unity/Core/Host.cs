// THE HOST'S PART of the Unity stand-in (no Unity API names it): what the program that plays Unity's
// role (example/Boot) calls to run frames and to feed input. Scenes: SceneManager.RegisterSceneBuilder.
//   Host.RunFrame(deltaTime)        one frame: scene loads, web responses, Start, FixedUpdate steps, Update,
//                                   Invoke, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, then the objects
//                                   destroyed during the frame go. Before it, what runs beside Unity in the
//                                   process for the same time: the Neon stand-in's in-process network, whose
//                                   servers (the loopback match) tick their rooms.
//   Host.CreatePrefab(name)         a prefab root (no scene, no messages) for Object.Instantiate to copy.
//   Host.PressKey / ReleaseKey      keys (and mouse buttons as KeyCode.Mouse0..6) for the next frame;
//   Host.SetAxis, Host.MousePosition  Input.GetAxis and Input.mousePosition.
//   Host.TouchDown / TouchMove / TouchUp  a finger (its id) put down, moved, lifted at a screen point (pixels) for the
//                                   next frame: Input.touchCount and GetTouch.
//   Host.Platform                   Application.platform (default: the OS's player); a phone's (Android,
//                                   IPhonePlayer) makes Application.isMobilePlatform true.
//   Host.ResourcesFolder            the folder Resources.Load reads; Host.AddResource registers an object.
//   Host.PersistentDataPath         Application.persistentDataPath (default: <temp>/NorviRio/persistent).
//   Host.ApplicationVersion         Application.version; Host.QuitRequested is set by Application.Quit.
//   Host.Shutdown()                 the player's end, as Unity's: OnApplicationQuit, then the scenes' objects go, then those
//                                   kept across loads.
//   Host.Pause(bool), Host.Focus(bool)  the OS pausing or resuming the player: OnApplicationPause/OnApplicationFocus.
//   Host.PackSprites(atlas, names)  packs blank sprites of those names into a sprite atlas, as a build packs its art.
//   Host.GuiLabels                  the texts that the last frame's OnGUI calls drew with GUI.Label.
//   Screen size: Screen.SetResolution, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Neon.Core.LocalNetwork.Run(deltaTime);
            Input.BeginFrame();
            Engine.RunFrame();
            Input.EndFrame();
        }

        public static void PressKey(KeyCode key) { Input.Press(key); Event.Enqueue(EventType.KeyDown, key); }
        public static void ReleaseKey(KeyCode key) { Input.Release(key); Event.Enqueue(EventType.KeyUp, key); }
        public static void SetAxis(string axisName, float value) => Input.s_Axes[axisName] = value;
        public static Vector3 MousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
        public static bool TouchDown(int fingerId, Vector2 position) => Input.TouchDown(fingerId, position);
        public static bool TouchMove(int fingerId, Vector2 position) => Input.TouchMove(fingerId, position);
        public static bool TouchUp(int fingerId) => Input.TouchUp(fingerId);
        public static RuntimePlatform Platform { get => Application.platform; set => Application.platform = value; }

        /// <summary>As the OS opening a URL of the game's (a deep link): Application.deepLinkActivated.</summary>
        public static void OpenDeepLink(string url) => Application.ActivateDeepLink(url);

        public static string ResourcesFolder { get; set; }
        internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
        public static void AddResource(string path, Object asset) => s_Resources[path] = asset;

        static string s_PersistentDataPath;
        public static string PersistentDataPath
        {
            get => s_PersistentDataPath ??= Path.Combine(Path.GetTempPath(), "NorviRio", "persistent");
            set => s_PersistentDataPath = value;
        }

        public static bool QuitRequested { get; internal set; }

        /// <summary>The texts that the last frame's OnGUI calls drew with GUI.Label, in order.</summary>
        public static IReadOnlyList<string> GuiLabels => GUI.s_Labels;

        /// <summary>
        /// As Unity when the player ends: OnApplicationQuit to the behaviours (unless Application.Quit sent it), then
        /// every object of the scenes is destroyed (OnDisable, OnDestroy).
        /// </summary>
        public static void Shutdown()
        {
            Application.Quit();
            // The scenes' objects go first, as a scene unload destroys them, then those kept across loads (the project context's)
            foreach (var root in Engine.FindObjects(typeof(Transform), true).Cast<Transform>().Where(t => t.parent == null)
                .OrderBy(t => t.gameObject.m_Scene == SceneManagement.SceneManager.DontDestroyOnLoadHandle).ToArray())
                Engine.DestroyNow(root.gameObject);
        }

        /// <summary>As the OS sends the player to the background (true) or back: OnApplicationPause to the behaviours.</summary>
        public static void Pause(bool paused)
        {
            foreach (var o in Engine.FindObjects(typeof(MonoBehaviour), false).ToArray()) Engine.SendMessage(o, "OnApplicationPause", paused);
        }

        /// <summary>As the player loses (false) or gains the focus: OnApplicationFocus to the behaviours.</summary>
        public static void Focus(bool focused)
        {
            foreach (var o in Engine.FindObjects(typeof(MonoBehaviour), false).ToArray()) Engine.SendMessage(o, "OnApplicationFocus", focused);
        }

        /// <summary>Packs a blank sprite for each name into the atlas, as Unity's build packs an atlas's sprites.</summary>
        public static void PackSprites(U2D.SpriteAtlas atlas, params string[] names)
        {
            atlas.m_PackedSprites = names.Select(name =>
            {
                Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }).ToArray();
        }

        /// <summary>What Application.version answers (Unity reads it from the build settings).</summary>
        public static string ApplicationVersion { get => Application.version; set => Application.version = value; }

        /// <summary>
        /// Makes the root of a prefab (what Unity keeps as an asset): it belongs to no scene, its components get
        /// no messages and FindObjectsOfType doesn't see it; Object.Instantiate makes live copies of it.
        /// Parent a child to it before adding the child's components, so that they don't wake up.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.m_Scene = Engine.AssetScene;
            return go;
        }
    }
}
