/*
 * Tests two menu pieces against live Unity objects built in code. The first test has a scene built
 * by a registered builder: a scene context with an installer, and an in-game menu view with a
 * child PressedButton wired into its private field. It then sends pointer events at the button and
 * counts the view's ChatButtonPressed event. The second test builds a MenuController directly over
 * three screens. It records every MenuChangedSignal payload in a list, pushes and pops screens
 * through RequestActiveMenuSignal, and checks each recorded change and the back button's
 * visibility. SetField, from TestFields, writes private serialized fields that a scene's inspector
 * would normally set.
 */
using System.Collections.Generic;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Installers;
using SBM.Logging;
using Source.Game.UI.InGameMenu;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Signals;
using Source.Test.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestFields;

namespace Game.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which matters because these load
    /// and unload scenes through the one shared SceneManager.
    /// </summary>
    [Collection("SBM scenes")]
    public class MenuTests
    {
        [Fact]
        public void PressedButtonPointerDownReachesTheInGameMenuViewsHandler()
        {
            // Both are assigned inside the build callback, which runs while LoadScene loads the
            // scene, so they are only read after LoadScene returns.
            InGameMenuView view = null;
            PressedButton chatButton = null;
            LoadScene("MenuTests.PressedButton", () =>
            {
                var context = new GameObject("SceneContext").AddComponent<SceneContext>();
                // The installer goes into the context's list so that the ShowImmersionModeSignal
                // binding is present for the view the context sets up.
                context.Installers.Add(context.gameObject.AddComponent<ImmersionSignalInstaller>());

                view = new GameObject("InGameMenu").AddComponent<InGameMenuView>();
                chatButton = new GameObject("ChatButton").AddComponent<PressedButton>();
                chatButton.transform.SetParent(view.transform);
                // Writes the private serialized reference directly, since no inspector assigns it
                // here.
                SetField(view, "_chatButton", chatButton);
            });

            // The scene context initialized the view, which listens to the button's PointerDown.
            int chatPresses = 0;
            view.ChatButtonPressed += () => chatPresses++;

            // Sends a full press, down then up, on the button's own GameObject.
            PointerDown(chatButton.gameObject);
            Assert.Equal(1, chatPresses);

            // A button that can't be pressed doesn't reach the view.
            chatButton.interactable = false;
            PointerDown(chatButton.gameObject);
            // Still 1: the press on the non-interactable button added nothing.
            Assert.Equal(1, chatPresses);

            // Unloading is asynchronous, and the frame after it lets it complete before another
            // test in the collection loads scenes.
            SceneManager.UnloadSceneAsync("MenuTests.PressedButton");
            Host.RunFrame(0.02f);
        }

        [Fact]
        public void MenuControllerPushesAndPopsScreensOnRequestActiveMenuSignal()
        {
            var requestActiveMenu = new RequestActiveMenuSignal();
            var menuChanged = new MenuChangedSignal();
            var changes = new List<MenuChangeData>();
            // Registering the list's Add records every change in firing order: index 0 is the
            // start screen and each push or pop appends one more.
            menuChanged.Register(changes.Add);

            var screens = new List<MenuView>
            {
                NewScreen(ScreenId.Home), NewScreen(ScreenId.Profile), NewScreen(ScreenId.ClanRoster),
            };
            var backButton = new GameObject("BackButton");

            // Only the start context, the screens, the two signals, the log, the back button and
            // the navigation toggle signal are given; every other argument is null.
            var controller = new MenuController(new StartScreenContext { Screen = ScreenId.Home }, screens,
                requestActiveMenu, menuChanged, null, new SBMLog("MenuTests"), null, backButton,
                null, null, null, null, null, null, new NavigationToggleSignal());
            // The start screen and the first recorded change exist only after LateInitialize.
            controller.LateInitialize();

            // The start screen is the root: the others are closed and there is nothing to go back to.
            Assert.Equal(ScreenId.Home, changes[0].NewScreen);
            Assert.False(screens[1].gameObject.activeSelf);
            Assert.False(backButton.activeSelf);

            // The last argument is the context carried by the change, and the distinct 42 and 7
            // let the later pops show which push's context came back. This push is recorded as
            // changes[1] (Home to Profile) and the next as changes[2].
            requestActiveMenu.Fire(ScreenTransitionType.Push, ScreenId.Profile, false, 42);
            requestActiveMenu.Fire(ScreenTransitionType.Push, ScreenId.ClanRoster, false, 7);
            Assert.Equal(ScreenId.Profile, changes[2].OldScreen);
            Assert.Equal(ScreenId.ClanRoster, changes[2].NewScreen);
            Assert.Equal(7, changes[2].Context);
            Assert.True(backButton.activeSelf);

            // Back pops to the screen below, with the context it was pushed with.
            requestActiveMenu.Fire(ScreenTransitionType.Pop, ScreenId.Back, false);
            // With the stack at Home, Profile, ClanRoster, the pop leaves Profile on top, and the
            // change carries 42 from Profile's push.
            Assert.Equal(ScreenId.Profile, changes[3].NewScreen);
            Assert.Equal(42, changes[3].Context);

            requestActiveMenu.Fire(ScreenTransitionType.Pop, ScreenId.Back, false);
            Assert.Equal(ScreenId.Home, changes[4].NewScreen);
            Assert.False(backButton.activeSelf);

            // The root can't be popped.
            requestActiveMenu.Fire(ScreenTransitionType.Pop, ScreenId.Back, false);
            // The start, two pushes and two pops make 5 changes, and the pop on the root adds
            // none.
            Assert.Equal(5, changes.Count);

            controller.Dispose();
        }

        /// <summary>
        /// Builds a screen whose id is written into its private _id field and whose GameObject is
        /// named after that id.
        /// </summary>
        private static MenuView NewScreen(ScreenId id)
        {
            var screen = new GameObject(id.ToString()).AddComponent<FakeMenuView>();
            SetField(screen, "_id", id);
            SetField(screen, "_registered3d", new List<GameObject>()); // a serialized list, filled by the scene
            return screen;
        }

        private static void PointerDown(GameObject target)
        {
            // A left-button event on the current EventSystem, so the button's handlers treat it as
            // a primary click.
            var eventData = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            // ExecuteEvents.Execute calls the handlers on the target GameObject itself, so the
            // view is reached only through the button's own handling.
            ExecuteEvents.Execute(target, eventData, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, eventData, ExecuteEvents.pointerUpHandler);
        }

        private static void LoadScene(string name, System.Action build)
        {
            // A scene that stays loaded, so the test scenes never become the active scene.
            if (!SceneManager.GetSceneByName("MenuTests.Base").IsValid())
            {
                // The base scene's builder adds nothing; the scene only needs to exist and stay
                // loaded.
                SceneManager.RegisterSceneBuilder("MenuTests.Base", () => { });
                SceneManager.LoadScene("MenuTests.Base", LoadSceneMode.Additive);
                Host.RunFrame(0.02f);
            }

            SceneManager.RegisterSceneBuilder(name, build);
            SceneManager.LoadScene(name, LoadSceneMode.Additive);
            // The frame lets the additive load finish and the builder run before the caller reads
            // the objects it made.
            Host.RunFrame(0.02f);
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
