/*
 * Registers the audio pools and the audio service with the dependency container, using
 * inspector-set values for the mixer, attenuation curve and volume limits. Both pools start at 32
 * objects, InternalAudioEvent is bound as transient, and the event factory receives the container.
 * AudioService is bound as a single NonLazy instance, and its other constructor arguments come
 * from the container.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
    public sealed class AudioServiceInstaller : MonoInstaller
    {
        [SerializeField]
        private PoolableAudioSource _poolableAudioSourcePrefab = null;

        [SerializeField]
        private AudioMixer _audioMixer = null;

        [SerializeField]
        private AnimationCurve _attenuationCurve = null;

        [SerializeField]
        private float _maxVolume = 0;

        /// <summary>
        /// -80 dB is the bottom of the Unity mixer's volume range; paired with _maxVolume, it
        /// bounds the remap in AudioService.GetAttenuation.
        /// </summary>
        [SerializeField]
        private float _muteVolume = -80;

        public AudioServiceInstaller()
        {
        }

        public override void InstallBindings(IContainer container)
        {
            AudioSourceFactory perAudioSourceFactory = new AudioSourceFactory(_poolableAudioSourcePrefab, 32);
            InternalAudioEventFactory eventFactory = new InternalAudioEventFactory(container, 32);
            container.Bind<SBM.DependencyInjection.Factories.IFactory<PoolableAudioSource>>().AsSingle<AudioSourceFactory>(perAudioSourceFactory);
            container.Bind<IInternalAudioEvent>().AsTransient<InternalAudioEvent>();
            container.Bind<SBM.DependencyInjection.Factories.IFactory<IInternalAudioEvent>>().AsSingle<InternalAudioEventFactory>(eventFactory);
            // WithArguments supplies mute before max, the same order as the AudioService
            // constructor parameters.
            container.Bind<IAudioService>().AsSingle<AudioService>().WithArguments(_audioMixer, _attenuationCurve, _muteVolume, _maxVolume).NonLazy();
        }
    }
}
