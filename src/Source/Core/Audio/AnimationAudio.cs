/*
 * Forwards play and stop requests for audio events to an injected audio service, so
 * animation-driven code can trigger sounds. The required GameObjectContext supplies the service
 * through the injected property. Initialize logs an error if nothing was injected.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Context;
using UnityEngine;

namespace Source.Core.Audio
{
	[RequireComponent(typeof(GameObjectContext))]
	public sealed class AnimationAudio : SBMBehaviour, IInitialize
	{
		[Inject]
		public IAudioService AudioService
		{
			get { return _audioService; }
			set { _audioService = value; }
		}

		public void Initialize()
		{
			// A null service means injection never happened; Play and Stop then do nothing instead
			// of throwing.
			if (_audioService == null)
			{
				_logger.LogError("Audio trigger has no GameObjectContext.  You must have a game object context attached, with the audio trigger in the Components list in order for it to play.");
			}
		}

		public void Play(AudioEvent audioEvent)
		{
			if (_audioService != null)
			{
				_audioService.Play(audioEvent, null, false);
			}
		}

		public void Stop(AudioEvent audioEvent)
		{
			if (_audioService != null)
			{
				_audioService.StopAll(audioEvent);
			}
		}

		private IAudioService _audioService;
	}
}
