using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Source.Game.Cameras;
using Source.Game.InputDevices;
using UnityEngine;

namespace Boot
{
    /// <summary>
    /// What a scene sets once its objects are made: the fields of its objects that point at others of the scene (the
    /// in-game menu's tabs, and a settings prefab's: the panel each shows, hidden until its tab is selected), values set on its objects (the
    /// HUD's primary weapon button), and the views whose canvas group starts transparent (hidden), as their state is
    /// saved in the scene; the Gameplay scene's game and UI cameras and the phone's joysticks where the scene places them.
    /// </summary>
    internal static class SceneStates
    {
        /// <summary>
        /// The settings screen's tabs: the panel each shows alone.
        /// </summary>
        private static readonly (string, string, string)[] SettingsTabs =
        {
            ("SettingsTabButton:Gameplay", "_panel", "GameplaySettingsOptionsView"),
            ("SettingsTabButton:Controls", "_panel", "SettingsControlsView"),
            ("SettingsTabButton:Audio", "_panel", "AudioSettingsView"),
            ("SettingsTabButton:Account", "_panel", "AccountSettingsView")
        };

        /// <summary>
        /// (object, its field, the view of the scene it points at), by scene or by the prefab's field
        /// </summary>
        private static readonly Dictionary<string, (string Holder, string Field, string Target)[]> Links =
            new Dictionary<string, (string, string, string)[]>
            {
                [Scenes.Gameplay] = new[]
                {
                    ("TabButton:Scoreboard", "_panel", "ScoreboardView"),
                    ("TabButton:InviteFriend", "_panel", "FriendInviteList"),
                    ("TabButton:Settings", "_panel", "GameplaySettingsView")
                },
                ["settingsPanelPrefab"] = SettingsTabs,
                ["settingsViewPrefab"] = SettingsTabs
            };

        /// <summary>
        /// (object, its field, the value set in the scene)
        /// </summary>
        private static readonly Dictionary<string, (string Holder, string Field, object Value)[]> Values =
            new Dictionary<string, (string, string, object)[]>
            {
                [Scenes.Gameplay] = new[] { ("WeaponButton:Primary", "_isPrimary", (object)true), ("left", "_nearLeftEdge", true) }
            };

        /// <summary>
        /// The views whose canvas group starts transparent.
        /// </summary>
        private static readonly Dictionary<string, string[]> Transparent = new Dictionary<string, string[]>
        {
            [Scenes.Gameplay] = new[] { "EmojiMenu" }
        };

        public static void Apply(string scene, Transform root)
        {
            Component[] all = root.GetComponentsInChildren<Component>(true);
            foreach ((string holder, string field, string target) in Links.TryGetValue(scene, out var links) ? links : new (string, string, string)[0])
            {
                Component from = all.FirstOrDefault(c => c.gameObject.name == holder && c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) != null);
                Component to = Of(all, target);
                FieldInfo info = from?.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
                info?.SetValue(from, info.FieldType == typeof(GameObject) ? (object)to?.gameObject : to);
            }

            foreach ((string holder, string field, object value) in Values.TryGetValue(scene, out var values) ? values : new (string, string, object)[0])
            {
                Component on = all.FirstOrDefault(c => c.gameObject.name == holder && c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) != null);
                on?.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(on, value);
            }

            foreach (string view in Transparent.TryGetValue(scene, out string[] transparent) ? transparent : new string[0])
            {
                CanvasGroup group = Of(all, view)?.GetComponent<CanvasGroup>();
                if (group != null)
                {
                    group.alpha = 0f;
                    group.interactable = false;
                    group.blocksRaycasts = false;
                }
            }

            if (scene == Scenes.Gameplay)
            {
                // The game camera, the rig's, is orthographic
                foreach (ICameraController game in all.OfType<ICameraController>())
                {
                    game.Camera.orthographic = true;
                }

                PlaceJoysticks(all);
            }
        }

        /// <summary>
        /// The UI camera is orthographic (the screen rect reads its size); the phone's two joysticks' areas each take a
        /// half of the screen, the left one the left half (an area's position is its bottom left corner, its size in pixels).
        /// </summary>
        private static void PlaceJoysticks(Component[] all)
        {
            Camera ui = all.OfType<SceneCameras>().FirstOrDefault()?.UICamera;
            if (ui == null)
            {
                return;
            }

            ui.orthographic = true;
            FieldInfo field = typeof(Joystick).GetField("_areaSprite", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Joystick joystick in all.OfType<Joystick>())
            {
                var area = (RectTransform)field.GetValue(joystick);
                area.pivot = Vector2.zero;
                area.sizeDelta = new Vector2(Screen.width / 2f, Screen.height);
                area.position = ui.ScreenToWorldPoint(new Vector3(joystick.name == "left" ? 0f : Screen.width / 2f, 0f, 0f));
            }
        }

        private static Component Of(Component[] all, string type)
        {
            return all.FirstOrDefault(c => c != null && c.GetType().Name == type);
        }
    }
}
