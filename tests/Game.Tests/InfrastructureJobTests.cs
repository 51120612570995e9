using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Installers;
using Source.Core.Installers;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Game.UI.PhotoStudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The app's infrastructure (photo studio, ...), each through the installers and services the program joins.
    /// </summary>
    [Collection("SBM scenes")]
    public class InfrastructureJobTests
    {
        [Fact]
        public void ThePhotographerOfTheMenusRendersASubjectToAPngOfTheSettingsSize()
        {
            SceneContext context = LoadScene("PhotoStudio", contextObject =>
            {
                // The studio prefab: a camera and the stage the subject stands on
                GameObject prefab = Host.CreatePrefab("Photographer");
                var stage = new GameObject("Stage");
                stage.transform.SetParent(prefab.transform, false);
                Photographer photographer = prefab.AddComponent<Photographer>();
                SetField(photographer, "_camera", prefab.AddComponent<Camera>());
                SetField(photographer, "_subjectRootTransform", stage.transform);
                var installer = contextObject.AddComponent<PhotographerInstaller>();
                SetField(installer, "_photographer", photographer);
                return installer;
            });
            Photographer studio = context.Container.Resolve<Photographer>();
            PhotoSettingsData settings = ScriptableObject.CreateInstance<PhotoSettingsData>();
            settings.Width = 8;
            settings.Height = 5;
            var weapon = new GameObject("Weapon");

            byte[] png = studio.SnapPNG(weapon, settings);

            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
            Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
            Assert.Equal(32, BigEndian(png, 16));
            Assert.Equal(20, BigEndian(png, 20));
            Assert.True(weapon == null);
            Assert.False(studio.GetComponent<Camera>().enabled);
            UnloadScene("PhotoStudio");
        }

        [Fact]
        public void SceneLoadsOfTheAuthenticatedPlayerGoToTheAnalytics()
        {
            SceneContext context = LoadScene("Telemetry", contextObject => contextObject.AddComponent<ProjectInstaller>(), true);
            SceneManager.RegisterSceneBuilder("TelemetryNext", () => { });
            ISceneLoader loader = context.Container.Resolve<ISceneLoader>();

            string beforeLogin = Log(() => loader.LoadScene("TelemetryNext"));
            context.Container.Resolve<IClientAPIService>().AuthenticateOffline(7, null);
            string afterLogin = Log(() => loader.LoadScene("TelemetryNext"));

            Assert.Contains("Cannot fire Start Scene Load Telemetry Event -- Not Authenticated!", beforeLogin);
            Assert.Contains("Cannot fire Completed Scene Load Telemetry Event -- Not Authenticated!", beforeLogin);
            Assert.DoesNotContain("Unity Analytics", beforeLogin);
            // The start and the end of the load, each a Unity Analytics event (and a GameAnalytics one)
            Assert.Equal(2, Regex.Matches(afterLogin, "Unity Analytics Result: Ok").Count);
            Assert.DoesNotContain("Not Authenticated", afterLogin);
            UnityEngine.Object.Destroy(context.gameObject);
            Host.RunFrame(0.02f);
        }

        /// <summary>
        /// What the game logs while it runs the action and then a few frames.
        /// </summary>
        private static string Log(Action action)
        {
            TextWriter output = Console.Out, errors = Console.Error;
            var log = new StringWriter();
            Console.SetOut(log);
            Console.SetError(log);
            try
            {
                action();
                for (int i = 0; i < 10; i++)
                {
                    Host.RunFrame(0.02f);
                }
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(errors);
            }

            return log.ToString();
        }

        private static int BigEndian(byte[] bytes, int at)
        {
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }

        /// <summary>
        /// Loads a scene holding one scene context with the installer the setup adds to its object; a project context
        /// survives the scene loads of the test (which destroys it at its end).
        /// </summary>
        private static SceneContext LoadScene(string name, Func<GameObject, MonoInstaller> setup, bool project = false)
        {
            SceneContext context = null;
            SceneManager.RegisterSceneBuilder(name, () =>
            {
                var contextObject = new GameObject("SceneContext");
                context = contextObject.AddComponent<SceneContext>();
                context.Installers.Add(setup(contextObject));
            });
            SceneManager.LoadScene(name, LoadSceneMode.Additive);
            Host.RunFrame(0.02f);
            context.IsProjectContext = project;
            return context;
        }

        private static void UnloadScene(string name)
        {
            SceneManager.UnloadSceneAsync(name);
            Host.RunFrame(0.02f);
        }

        private static void SetField(object target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }

            throw new ArgumentException(field);
        }
    }
}
