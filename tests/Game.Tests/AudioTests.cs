/*
 * Loads a scene whose context installs the project, application-state and audio-service
 * installers, then plays one audio event through the resolved IAudioService. The settings file
 * written beforehand feeds the SFX level, which reaches the mixer as a decibel value. The event's
 * own volume goes onto the pooled AudioSource. Frames are then run until the clip has played out,
 * and the test checks that the source is back in the pool. The persistent data path is swapped for
 * a temporary folder and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Factories;
using Source.Core.Audio;
using Source.Core.Connectivity;
using Source.Core.Installers;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestFields;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs tests that share this collection one after another, so the scenes and the static
    /// Host they drive are never used by two tests at once.
    /// </summary>
    [Collection("SBM scenes")]
    public class AudioTests
    {
        [Fact]
        public void AudioServicePlaysAnEventThroughIAudioServiceWithTheVolumeTheSettingsHold()
        {
            // A GUID-named folder keeps the settings file of this run apart from any other run's.
            string folder = Path.Combine(Path.GetTempPath(), "AudioTests-" + Guid.NewGuid().ToString("N"));
            string previous = Host.PersistentDataPath;
            Host.PersistentDataPath = folder;
            Directory.CreateDirectory(folder);
            // What the settings screen saved last time: sound effects at 40 %.
            File.WriteAllText(Path.Combine(folder, "UserSettings.dat"),
                "{\"AudioSettingsData\":{\"MusicVolume\":100.0,\"SFXVolume\":40.0,\"VOVolume\":100.0}}");
            // The finally block restores the data path and deletes the folder even when an
            // assertion throws.
            try
            {
                var mixer = new AudioMixer();
                SceneContext context = null;
                // The builder runs only when the scene loads, so context stays null until after
                // LoadScene and the frame that follows.
                SceneManager.RegisterSceneBuilder("AudioTests", () =>
                {
                    GameObject prefab = Host.CreatePrefab("PoolableAudioSource");
                    AudioSource prefabSource = prefab.AddComponent<AudioSource>();
                    // The prefab's private _source is set through reflection, since the pooled
                    // component has no other way to receive its AudioSource.
                    SetField(prefab.AddComponent<PoolableAudioSource>(), "_source", prefabSource);

                    var contextObject = new GameObject("SceneContext");
                    context = contextObject.AddComponent<SceneContext>();
                    context.Installers.Add(contextObject.AddComponent<ProjectInstaller>());
                    context.Installers.Add(contextObject.AddComponent<ApplicationStateInstaller>());
                    var audioInstaller = contextObject.AddComponent<AudioServiceInstaller>();
                    SetField(audioInstaller, "_poolableAudioSourcePrefab", prefab.GetComponent<PoolableAudioSource>());
                    SetField(audioInstaller, "_audioMixer", mixer);
                    // An identity curve leaves the 0.4 settings fraction unchanged before it is
                    // mapped to decibels.
                    SetField(audioInstaller, "_attenuationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
                    context.Installers.Add(audioInstaller);
                });
                SceneManager.LoadScene("AudioTests", LoadSceneMode.Additive);
                Host.RunFrame(0.02f);

                var clip = new AudioClip { name = "Shot", length = 1f };
                AudioEvent shot = ScriptableObject.CreateInstance<AudioEvent>();
                shot.Clips = new List<AudioClip> { clip };
                shot.Output = "SFX";
                SetField(shot, "_modeType", AudioModeType.Random);
                // This 0.5 is the per-event volume that lands on the source; the 40 % setting goes
                // to the mixer instead.
                SetField(shot, "_audioSourceParams", new AudioSourceParams { Volume = 0.5f });

                IAudioService audio = context.Container.Resolve<IAudioService>();
                int id = audio.Play(shot);

                Assert.True(id >= 0);
                // The source is found by its clip reference; if no pooled object holds the clip,
                // Find returns null and the test fails with an exception.
                AudioSource source = context.Container.Resolve<IFactory<PoolableAudioSource>>().Objects
                    .Find(p => p.GetComponent<AudioSource>().clip == clip).GetComponent<AudioSource>();
                Assert.True(source.isPlaying);
                Assert.Equal(0.5f, source.volume);
                Assert.Same(mixer.FindMatchingGroups("SFX")[0], source.outputAudioMixerGroup);
                // 40 % on the linear curve between the installer's mute (-80 dB) and max (0 dB) volumes.
                Assert.True(mixer.GetFloat("SFXVolume", out float sfx));
                // -80 + 0.4 × 80 = -48, compared to three decimal places.
                Assert.Equal(-48f, sfx, 3);

                // Once the clip has played out, its source goes back to the pool.
                for (int i = 0; i < 30; i++)
                {
                    // 30 frames of 0.05 s give 1.5 s, which is past the clip's 1 s length.
                    Host.RunFrame(0.05f);
                }

                Assert.False(source.isPlaying);
                Assert.False(source.enabled);
                Assert.Equal(0, context.Container.Resolve<IFactory<PoolableAudioSource>>().GetTotalActive());

                // The scene is unloaded so the next test in the collection starts without it.
                SceneManager.UnloadSceneAsync("AudioTests");
                Host.RunFrame(0.02f);
            }
            finally
            {
                // The path is restored before the folder it pointed at is deleted.
                Host.PersistentDataPath = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
