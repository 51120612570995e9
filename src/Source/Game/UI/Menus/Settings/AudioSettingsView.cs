/*
 * Binds three sliders to the audio service's music, voice-over and sound-effect volumes.
 * Initialize copies the current volumes into the sliders and subscribes to their events. Each
 * value change pushes the new volume to the service. Releasing the voice-over or sound-effect
 * slider plays a sample at the new level, after stopping that slider's previous sample. OnDestroy
 * unsubscribes and drops the service reference.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Audio;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
	public sealed class AudioSettingsView : SBMBehaviour, IInitialize
	{
		[Inject]
		private IAudioService AudioService
		{
			set
			{
				_audioService = value;
			}
		}
		
		[SerializeField] DescriptiveSlider _musicSlider;
		[SerializeField] DescriptiveSlider _voiceOverSlider;
		[SerializeField] DescriptiveSlider _soundEffectsSlider;

		[SerializeField] AudioEvent _VOEvent;
		[SerializeField] AudioEvent _sfxEvent;

		private IAudioService _audioService;

		/// <summary>
		/// These hold the IDs returned by Play so the next release can stop that sample. -1 means
		/// no sample is tracked.
		/// </summary>
		int _voAudioID;
		int _sfxAudioID;
		
		public void Initialize()
		{
			AudioSettingsData audioData = null;

			// Reset on each Initialize so an ID from an earlier session is never stopped.
			_voAudioID = -1;
			_sfxAudioID = -1;
			
			if(_audioService != null)
			{
				audioData = _audioService.AudioVolumes;
			}
			else
			{
				LogError($"{nameof(_audioService)} is not valid!");
			}

			if(_musicSlider != null)
			{
				// The value is assigned before the handler is attached, so this initial assignment
				// cannot reach OnMusicValueChanged.
				_musicSlider.Value = audioData.MusicVolume;
				_musicSlider.ValueChanged += OnMusicValueChanged;
			}
			else
			{
				LogError($"{nameof(_musicSlider)} is not set in the inspector!");
			}

			if(_voiceOverSlider != null)
			{
				_voiceOverSlider.Value = audioData.VOVolume;
				_voiceOverSlider.ValueChanged += OnVOChanged;
				// The voice-over sample plays only on release, not on every value change while
				// dragging.
				_voiceOverSlider.SliderReleased += OnVOSliderReleased;
			}
			else
			{
				LogError($"{nameof(_voiceOverSlider)} is not set in the inspector!");
			}

			if(_soundEffectsSlider != null)
			{
				_soundEffectsSlider.Value = audioData.SFXVolume;
				_soundEffectsSlider.ValueChanged += OnSFXValueChanged;
				_soundEffectsSlider.SliderReleased += OnSFXSliderReleased;
			}
			else
			{
				LogError($"{nameof(_soundEffectsSlider)} is not set in the inspector!");
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if(_musicSlider != null)
			{
				_musicSlider.ValueChanged -= OnMusicValueChanged;
			}
			if(_voiceOverSlider != null)
			{
				_voiceOverSlider.ValueChanged -= OnVOChanged;
				_voiceOverSlider.SliderReleased -= OnVOSliderReleased;
			}
			if(_soundEffectsSlider != null)
			{
				_soundEffectsSlider.ValueChanged -= OnSFXValueChanged;
				_soundEffectsSlider.SliderReleased -= OnSFXSliderReleased;
			}
			_audioService = null;
		}

		void OnMusicValueChanged(float value)
		{
			_audioService.SetMusicVolume(value);
		}

		void OnVOChanged(float value)
		{
			_audioService.SetVOVolume(value);
		}

		void OnSFXValueChanged(float value)
		{
			_audioService.SetSoundEffectVolume(value);
		}

		void OnSFXSliderReleased()
		{
			// The previous sample is stopped first so repeated releases don't overlap. For
			// example, if a release stored ID 7, the next release calls Stop(7) and then stores
			// the new ID.
			if(_sfxAudioID != -1)
			{
				_audioService.Stop(_sfxAudioID);
			}
			_sfxAudioID = _audioService.Play(_sfxEvent);
		}

		void OnVOSliderReleased()
		{
			if(_voAudioID != -1)
			{
				_audioService.Stop(_voAudioID);
			}
			_voAudioID = _audioService.Play(_VOEvent);
		}
	}
}
