using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Boot
{
    /// <summary>
    /// Starts the game as Unity would: loads the Boot scene and runs frames. Its standard input stands in for
    /// Unity's input and display, one command a line:
    ///   frames N          run N frames
    ///   click NAME        a pointer click on the active button or toggle on the GameObject named NAME (or PARENT/NAME;
    ///                     NAME#N: the Nth of them), else on another object so named that takes pointer clicks
    ///   type NAME TEXT    enter TEXT into the active input field NAME (or PARENT/NAME) and end the edit
    ///   slide NAME VALUE  drag the active slider NAME (or PARENT/NAME) to VALUE and let go
    ///   drag NAME DX DY   press the pointer on the active object NAME (or PARENT/NAME), move it by DX, DY pixels over
    ///                     a few frames and let go (a swipe)
    ///   pause, resume     the OS sends the player to the background and back (OnApplicationPause, OnApplicationFocus)
    ///   key KEY           hold the key (a KeyCode name) through one of the client's ticks (two frames)
    ///   screen            print what the loaded scenes show
    ///   link URL          the OS opens the game's URL (a deep link)
    ///   quit              stop (as does the end of the input); the player ends as Unity's does
    ///   touch ..., pad ...  fingers on the touch screen, a gamepad (Devices)
    /// Options: --data DIR (the persistent data folder, where UserSettings.dat is read), --resources DIR (the
    /// folder Resources.Load reads, e.g. BuildSettings.json; by default the program's own folder, which holds the build's
    /// data, StreamingAssets and the settings assets' values).
    /// --platform NAME: the player's RuntimePlatform (Android or IPhonePlayer: it starts as a phone).
    /// --fake-platform-user ID: the platform installer's editor setting, a platform user of that id signed in.
    /// </summary>
    public static class Program
    {
        private const float FrameTime = 1f / 60f;
        // The client reads its input on its 30 Hz tick: one of them in every two frames
        private const int KeyFrames = 2;

        public static int Main(string[] args)
        {
            // The build's files (Data, StreamingAssets, settings assets' values) are next to the program
            Host.ResourcesFolder = AppContext.BaseDirectory;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data":
                        Host.PersistentDataPath = Path.GetFullPath(args[i + 1]);
                        break;
                    case "--resources":
                        Host.ResourcesFolder = Path.GetFullPath(args[i + 1]);
                        break;
                    case "--platform" when Enum.TryParse(args[i + 1], out RuntimePlatform platform):
                        Host.Platform = platform;
                        break;
                    case "--fake-platform-user":
                        // The platform installer's editor setting: a platform user of this id is signed in (FakeSocial)
                        Placeholders.Values["PlatformInstaller.authenticateFakeEditorUser"] = true;
                        Placeholders.Values["PlatformInstaller.fakeUserEditorID"] = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine($"Unknown option {args[i]}");
                        return 2;
                }
            }

            Directory.CreateDirectory(Host.PersistentDataPath);
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Boot);
            Host.RunFrame(FrameTime);

            string line;
            while (!Host.QuitRequested && (line = Console.In.ReadLine()) != null)
            {
                if (!Run(line.Trim()))
                {
                    break;
                }
            }

            Host.Shutdown();
            return 0;
        }

        /// <summary>
        /// Runs one command; false when the program should stop.
        /// </summary>
        private static bool Run(string line)
        {
            string[] parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return true;
            }

            switch (parts[0])
            {
                case "frames" when parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int count):
                    RunFrames(count);
                    break;
                case "click" when parts.Length > 1:
                    Click(line.Substring(line.IndexOf(' ') + 1).Trim());
                    break;
                case "type" when parts.Length > 1:
                    Type(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                    break;
                case "slide" when parts.Length > 2 && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value):
                    Slide(parts[1], value);
                    break;
                case "drag" when parts.Length > 2 && parts[2].Split(' ') is string[] d && d.Length == 2 &&
                    float.TryParse(d[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx) &&
                    float.TryParse(d[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy):
                    Drag(parts[1], new Vector2(dx, dy));
                    break;
                case "pause":
                    Host.Focus(false);
                    Host.Pause(true);
                    RunFrames(1);
                    break;
                case "resume":
                    Host.Pause(false);
                    Host.Focus(true);
                    RunFrames(1);
                    break;
                case "key" when parts.Length > 1 && Enum.TryParse(parts[1], true, out KeyCode key):
                    Host.PressKey(key);
                    RunFrames(KeyFrames);
                    Host.ReleaseKey(key);
                    RunFrames(1);
                    break;
                case "link" when parts.Length > 1:
                    Host.OpenDeepLink(line.Substring(line.IndexOf(' ') + 1).Trim());
                    break;
                case "screen":
                    ScreenPrinter.Print(Console.Out);
                    break;
                case "quit":
                    return false;
                case "touch":
                case "pad":
                    Devices.Run(line, RunFrames);
                    break;
                default:
                    Console.Error.WriteLine($"Unknown command: {line}");
                    break;
            }

            return true;
        }

        private static void RunFrames(int count)
        {
            for (int i = 0; i < count && !Host.QuitRequested; i++)
            {
                Host.RunFrame(FrameTime);
            }
        }

        private static void Click(string name)
        {
            // NAME#N: the Nth of the buttons so named
            int hash = name.LastIndexOf('#');
            int index = hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) ? n - 1 : 0;
            name = hash > 0 && index >= 0 ? name.Substring(0, hash) : name;
            Component target = Object.FindObjectsOfType<Selectable>()
                .Where(s => Named(s.transform, name) && (s is Button || s is Toggle) && s.IsInteractable() && Drawn(s.transform)).ElementAtOrDefault(index);

            // Else another object that takes a pointer click (e.g. a verify code's digit)
            target = target ?? Object.FindObjectsOfType<MonoBehaviour>()
                .Where(b => b is IPointerClickHandler && b.isActiveAndEnabled && Named(b.transform, name) && Drawn(b.transform)).ElementAtOrDefault(index);
            if (target == null)
            {
                Console.Error.WriteLine($"No active button or toggle named {name}");
                return;
            }

            // As Unity sends a pointer press: down, up, then click
            var pointer = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(target.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target.gameObject, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target.gameObject, pointer, ExecuteEvents.pointerClickHandler);
            RunFrames(1);
        }

        /// <summary>
        /// An object is named by its name, or by the end of its path (parent/child).
        /// </summary>
        private static bool Named(Transform node, string name)
        {
            string path = node.name;
            for (Transform parent = node.parent; parent != null && path.Length < name.Length; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }

            return path == name;
        }

        /// <summary>
        /// Under a disabled canvas (a hidden MenuView) nothing is drawn, so no pointer hits it.
        /// </summary>
        private static bool Drawn(Transform node)
        {
            for (; node != null; node = node.parent)
            {
                if (node.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled) return false;
            }

            return true;
        }

        private static void Type(string name, string text)
        {
            TMP_InputField field = Object.FindObjectsOfType<TMP_InputField>()
                .FirstOrDefault(f => Named(f.transform, name) && f.IsInteractable() && Drawn(f.transform));
            if (field == null)
            {
                Console.Error.WriteLine($"No active input field named {name}");
                return;
            }

            try
            {
                field.ActivateInputField();
                field.text = text;
                field.DeactivateInputField();
            }
            catch (Exception e)
            {
                // As Unity, which logs an exception of an input's handlers and goes on
                Debug.LogException(e);
            }

            RunFrames(1);
        }

        /// <summary>
        /// As a drag of the slider's handle: its value follows, then the pointer is let go over it.
        /// </summary>
        private static void Slide(string name, float value)
        {
            Slider slider = Object.FindObjectsOfType<Slider>().FirstOrDefault(s => Named(s.transform, name) && s.IsInteractable());
            if (slider == null)
            {
                Console.Error.WriteLine($"No active slider named {name}");
                return;
            }

            var pointer = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(slider.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            slider.value = value;
            ExecuteEvents.Execute(slider.gameObject, pointer, ExecuteEvents.pointerUpHandler);
            RunFrames(1);
        }

        /// <summary>
        /// As Unity's input module delivers a drag of the pointer pressed on the object: down to the first object up from it
        /// that takes it (else the press goes to the one that takes clicks), then to the first that takes drags: the drag's
        /// begin (the press, if another object took it, is let go), a move a frame, and once the pointer is let go: up, a
        /// click when the press took clicks, the drag's end.
        /// </summary>
        private static void Drag(string name, Vector2 distance)
        {
            const int Steps = 10;
            Transform pressed = Object.FindObjectsOfType<Transform>().FirstOrDefault(t => Named(t, name) && Drawn(t));
            GameObject drag = pressed != null ? ExecuteEvents.GetEventHandler<IDragHandler>(pressed.gameObject) : null;
            if (drag == null)
            {
                Console.Error.WriteLine($"No active object named {name} takes a drag");
                return;
            }

            var pointer = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                pointerPressRaycast = new RaycastResult { gameObject = pressed.gameObject },
                pointerCurrentRaycast = new RaycastResult { gameObject = pressed.gameObject }
            };
            GameObject press = ExecuteEvents.ExecuteHierarchy(pressed.gameObject, pointer, ExecuteEvents.pointerDownHandler) ??
                ExecuteEvents.GetEventHandler<IPointerClickHandler>(pressed.gameObject);
            pointer.pointerPress = press;
            ExecuteEvents.Execute(drag, pointer, ExecuteEvents.beginDragHandler);
            if (press != drag)
            {
                ExecuteEvents.Execute(press, pointer, ExecuteEvents.pointerUpHandler);
                press = null;
            }

            for (int i = 0; i < Steps; i++)
            {
                pointer.delta = distance / Steps;
                pointer.position += pointer.delta;
                ExecuteEvents.Execute(drag, pointer, ExecuteEvents.dragHandler);
                RunFrames(1);
            }

            ExecuteEvents.Execute(press, pointer, ExecuteEvents.pointerUpHandler);
            if (press != null && press == ExecuteEvents.GetEventHandler<IPointerClickHandler>(pressed.gameObject))
            {
                ExecuteEvents.Execute(press, pointer, ExecuteEvents.pointerClickHandler);
            }

            ExecuteEvents.Execute(drag, pointer, ExecuteEvents.endDragHandler);
            RunFrames(1);
        }
    }
}
