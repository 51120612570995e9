using System.Reflection;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Installers;
using Source.Game.UI.InGameMenu;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("SBM scenes")]
    public class MenuTests
    {
        [Fact]
        public void PressedButtonPointerDownReachesTheInGameMenuViewsHandler()
        {
            InGameMenuView view = null;
            PressedButton chatButton = null;
            LoadScene("MenuTests.PressedButton", () =>
            {
                var context = new GameObject("SceneContext").AddComponent<SceneContext>();
                context.Installers.Add(context.gameObject.AddComponent<ImmersionSignalInstaller>());

                view = new GameObject("InGameMenu").AddComponent<InGameMenuView>();
                chatButton = new GameObject("ChatButton").AddComponent<PressedButton>();
                chatButton.transform.SetParent(view.transform);
                SetField(view, "_chatButton", chatButton);
            });

            // The scene context initialized the view, which listens to the button's PointerDown.
            int chatPresses = 0;
            view.ChatButtonPressed += () => chatPresses++;

            PointerDown(chatButton.gameObject);
            Assert.Equal(1, chatPresses);

            // A button that can't be pressed doesn't reach the view.
            chatButton.interactable = false;
            PointerDown(chatButton.gameObject);
            Assert.Equal(1, chatPresses);

            SceneManager.UnloadSceneAsync("MenuTests.PressedButton");
            Host.RunFrame(0.02f);
        }

        private static void PointerDown(GameObject target)
        {
            var eventData = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(target, eventData, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, eventData, ExecuteEvents.pointerUpHandler);
        }

        private static void LoadScene(string name, System.Action build)
        {
            // A scene that stays loaded, so the test scenes never become the active scene.
            if (!SceneManager.GetSceneByName("MenuTests.Base").IsValid())
            {
                SceneManager.RegisterSceneBuilder("MenuTests.Base", () => { });
                SceneManager.LoadScene("MenuTests.Base", LoadSceneMode.Additive);
                Host.RunFrame(0.02f);
            }

            SceneManager.RegisterSceneBuilder(name, build);
            SceneManager.LoadScene(name, LoadSceneMode.Additive);
            Host.RunFrame(0.02f);
        }

        private static void SetField(object target, string field, object value)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }

            throw new System.ArgumentException(field);
        }

        /// <summary>What the gameplay scene's installers bind for the in-game menu view.</summary>
        public sealed class ImmersionSignalInstaller : MonoInstaller
        {
            public override void InstallBindings(IContainer container)
            {
                container.BindSelf<ShowImmersionModeSignal>();
            }
        }
    }
}
