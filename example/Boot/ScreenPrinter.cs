using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using SBM.DependencyInjection.Context;
using Source.Game.UI.Menus;
using Source.Game.UI.Overlay;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Boot
{
    /// <summary>
    /// Prints what the loaded scenes show: the active objects that display something (enabled texts, buttons, toggles,
    /// sliders, input fields, filled images (a weapon's ammo), the sprites of plain images, an animator's states that its bools turn on, the camera's targets (and where they are), the edge indicators (and where they are on the screen), the game's views, menu screens, dialogs and entity facades), indented by their place in the
    /// hierarchy; the objects under a disabled canvas or a transparent canvas group are hidden; then the labels the GUI drew.
    /// </summary>
    internal static class ScreenPrinter
    {
        public static void Print(TextWriter output)
        {
            var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
            output.WriteLine($"--- screen (scenes: {string.Join(", ", scenes)}) ---");

            IEnumerable<Transform> roots = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
            foreach (Transform root in roots)
            {
                Print(root, 0, output);
            }

            // What the last frame's OnGUI calls drew (the network monitor's figures)
            foreach (string label in Host.GuiLabels)
            {
                output.WriteLine($"GUI label: \"{label.Replace('\n', ' ').Replace('\t', ' ')}\"");
            }

            output.WriteLine("---");
        }

        private static void Print(Transform node, int indent, TextWriter output)
        {
            // Inactive objects, disabled canvases and transparent groups show nothing
            if (!node.gameObject.activeInHierarchy || node.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled ||
                node.GetComponent<CanvasGroup>() is CanvasGroup group && group.enabled && group.alpha <= 0f)
            {
                return;
            }

            string shown = Describe(node.gameObject);
            if (shown != null)
            {
                output.WriteLine($"{new string(' ', indent * 2)}{node.name}: {shown}");
                indent++;
            }

            for (int i = 0; i < node.childCount; i++)
            {
                Print(node.GetChild(i), indent, output);
            }
        }

        private static string Describe(GameObject gameObject)
        {
            var parts = new List<string>();
            foreach (Component component in gameObject.GetComponents<Component>())
            {
                switch (component)
                {
                    case TMP_Text text when text.enabled:
                        parts.Add($"text \"{text.text}\"");
                        break;
                    case Button button:
                        parts.Add(button.IsInteractable() ? "button" : "button (disabled)");
                        break;
                    case Toggle toggle:
                        parts.Add(toggle.isOn ? "toggle on" : "toggle off");
                        break;
                    case Slider slider:
                        parts.Add("slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
                        break;
                    case TMP_InputField field:
                        parts.Add($"input \"{field.text}\"");
                        break;
                    case Image image when image.type == Image.Type.Filled:
                        parts.Add("fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) + (image.sprite != null ? " " + image.sprite.name : ""));
                        break;
                    case Image image when image.enabled && image.sprite != null:
                        parts.Add("image " + image.sprite.name);
                        break;
                    case Animator animator when animator.isActiveAndEnabled && animator.runtimeAnimatorController != null &&
                                                animator.runtimeAnimatorController.animationClips.Any(c => animator.GetBool(Animator.StringToHash(c.name))):
                        // The states of its controller that its bools turn on (the bounty over a pawn)
                        parts.Add("animator " + string.Join(", ", animator.runtimeAnimatorController.animationClips
                            .Where(c => animator.GetBool(Animator.StringToHash(c.name))).Select(c => c.name)));
                        break;
                    case ProCamera2D camera when camera.CameraTargets.Count > 0:
                        parts.Add("camera following " + string.Join(", ", camera.CameraTargets.Select(t => t.TargetTransform != null ? t.TargetTransform.name + At(t.TargetTransform) : "nothing")));
                        break;
                    case EdgeIndicator indicator:
                        parts.Add("edge indicator" + At(indicator.transform));
                        break;
                    case MonoBehaviour behaviour when IsView(behaviour):
                        parts.Add(behaviour.GetType().Name);
                        break;
                }
            }

            return parts.Count > 0 ? string.Join(", ", parts) : null;
        }

        /// <summary>
        /// Where a followed object is in the world, or an edge indicator on the screen (x, y).
        /// </summary>
        private static string At(Transform target)
        {
            return string.Format(CultureInfo.InvariantCulture, " at ({0:0.00}, {1:0.00})", target.position.x, target.position.y);
        }

        private static bool IsView(MonoBehaviour behaviour)
        {
            string name = behaviour.GetType().Name;
            return behaviour.GetType().Assembly == typeof(SceneContext).Assembly && (name.EndsWith("View") || name.EndsWith("Menu") || name.EndsWith("Dialog") ||
                name.EndsWith("Facade") || name.EndsWith("Circle") || behaviour is MenuView);
        }
    }
}
