using System;
using System.Reflection;
using SBM.DependencyInjection.Context;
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

        private static int BigEndian(byte[] bytes, int at)
        {
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }

        /// <summary>
        /// Loads a scene holding one scene context with the installers the setup adds to its object.
        /// </summary>
        private static SceneContext LoadScene(string name, Func<GameObject, SBM.DependencyInjection.Installers.MonoInstaller> setup)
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
