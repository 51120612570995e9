/*
 * Drives a player's jetpack visuals and sound. Initialize reads the jetpack particle start color
 * and builds a translucent copy of it. Display switches the jetpack and afterburn emission
 * together with a looping audio event, tracked by its play ID, and PlayDodgeEffect fires a
 * one-shot dodge burst with its sound. A death flag set through ShowJetpackDeathEffect freezes
 * Display so the death sequence alone controls the particles. Initialize must run before
 * SetTranslucent, because the two gradients are only filled there.
 */
using Source.Core.Audio;
using SBM;
using SBM.DependencyInjection;
using UnityEngine;
using UnityEngine.Events;

namespace Source.Game.VisualEffects.Player
{
	public sealed class JetpackEffect : SBMBehaviour, IInitialize
	{
		private IAudioService _audioService;

		#region Event Fields

		[Space]
		
		[Header("Effects")]

		[SerializeField]
		private ParticleSystem 
			_jetpackEffect;

		[SerializeField]
		private ParticleSystem 
			_dodgeEffect;

		[SerializeField] 
		private ParticleSystem
			_afterburnEffect;

		#endregion Event Fields

		#region Audio Fields

		[Space]
		
		[Header("Audio")]

		[SerializeField] 
		private AudioEvent 
			_localPlayerJetpackAudio;

		[SerializeField] 
		private AudioEvent 
			_enemyJetpackAudio;

		[SerializeField]
		private AudioEvent 
			_dodgeAudio;

		#endregion Audio Fields

		#region Colors

		/// <summary>
		/// Start color read from the jetpack particle system in Initialize; SetTranslucent switches
		/// back to it.
		/// </summary>
		private ParticleSystem.MinMaxGradient 
			_originalColor;

		private ParticleSystem.MinMaxGradient 
			_translucentColor;

		/// <summary>
		/// Alpha written into the translucent copy: with 0.3, the translucent gradient keeps the
		/// original color at 30% opacity.
		/// </summary>
		[SerializeField]
		[Range(0f, 1f)]
		private float 
			_translucentOpacity;

		#endregion Colors

		#region Properties

		[Inject]
		public IAudioService AudioService { private get { return _audioService; } set { _audioService = value; } }

		#endregion Properties
		
		private bool 
			_showing;

		/// <summary>
		/// Play ID of the looping jetpack sound, or -1 while none plays; Display checks for -1 so
		/// it never starts a second loop and knows when there is nothing to stop.
		/// </summary>
		private int
			_jetpackAudioID = -1;

		/// <summary>
		/// While true, Display ignores every call, so normal show and hide requests cannot switch
		/// the jetpack during the death effect.
		/// </summary>
		private bool
			_jetPackDeathInProgress;

		public void Initialize()
		{
			if (Equals(objA: _jetpackEffect, objB: null).Equals(obj: false))
			{
				_originalColor = _jetpackEffect.main.startColor;
				
				// MinMaxGradient is a struct, so this is a separate copy whose alpha can change
				// without touching _originalColor.
				_translucentColor = _originalColor;
				
				Color color = _translucentColor.color;

				color.a = _translucentOpacity;

				_translucentColor.color = color;
			}
			else
			{
				LogError(message: "Particle System not hooked up in inspector on JetpackEffect!");
			}
			
			if (Equals(objA: _dodgeEffect, objB: null))
			{
				LogError(message: "Dodge effect not hooked up in inspector!");
			}
			
			if (_localPlayerJetpackAudio == null)
			{
				LogError(message: "Audio event for jetpack SFX not referenced!");
			}
			
			if (_dodgeAudio == null)
			{
				LogError(message: "Audio event for dodge SFX not referenced!");
			}
		}

		public void Display(bool show, bool isLocalPlayer)
		{
			// Acts only when the requested state differs from the current one, so repeated calls
			// with the same value neither restart particles nor replay audio.
			if (_showing.Equals(obj: show).Equals(obj: false) &&
			    _jetPackDeathInProgress.Equals(obj: false))
			{
				_showing = show;

				if (show.Equals(obj: true))
				{
					ShowJetpackEffect(show: true);

					if (_jetpackAudioID.Equals(obj: -1).Equals(obj: true))
					{
						// The local player and other players use different audio events; the ID
						// from either one is kept so the hide branch can stop it.
						if (isLocalPlayer.Equals(obj: true))
						{
							_jetpackAudioID = _audioService.Play(audioEvent: _localPlayerJetpackAudio,
							                                     parent: _transform,
							                                     isLocalPlayer: true);
						}
						else
						{
							_jetpackAudioID = _audioService.Play(audioEvent: _enemyJetpackAudio,
							                                     parent: _transform,
							                                     isLocalPlayer: false);
						}
					}
				}
				else
				{
					ShowJetpackEffect(show: false);

					if (_jetpackAudioID.Equals(obj: -1).Equals(obj: false))
					{
						_audioService.Stop(hash: _jetpackAudioID);

						_jetpackAudioID = -1;
					}
				}
			}
		}

		/// <summary>
		/// Changing the start color only affects particles emitted from now on; the dodge effect
		/// gets the same two gradients, which were taken from the jetpack effect.
		/// </summary>
		public void SetTranslucent(bool enabled)
		{
			if (_jetpackEffect != null)
			{
				ParticleSystem.MainModule module = _jetpackEffect.main;
				
				module.startColor = (enabled == true) ? _translucentColor : _originalColor;
			}

			if (_dodgeEffect != null)
			{
				ParticleSystem.MainModule module = _dodgeEffect.main;
				
				module.startColor = (enabled == true) ? _translucentColor : _originalColor;
			}
		}

		public void ClearJetPack()
		{
			// StopEmittingAndClear with children removes particles already alive on all three
			// systems, unlike the plain Stop in ShowJetpackEffect.
			_dodgeEffect.Stop(withChildren: true, stopBehavior: ParticleSystemStopBehavior.StopEmittingAndClear);
			
			_jetpackEffect.Stop(withChildren: true, stopBehavior: ParticleSystemStopBehavior.StopEmittingAndClear);
			
			_afterburnEffect.Stop(withChildren: true, stopBehavior: ParticleSystemStopBehavior.StopEmittingAndClear);
		}

		public void PlayDodgeEffect(bool isLocalPlayer)
		{
			_dodgeEffect.Play();
			
			// The dodge sound's play ID is not kept, so it is never stopped here.
			_audioService.Play(audioEvent: _dodgeAudio, parent: _transform, isLocalPlayer: isLocalPlayer);
		}

		public void ShowJetpackEffect(bool show)
		{
			// Emission is switched on both the jetpack and afterburn systems, but only the jetpack
			// system is played or stopped; the default Stop lets live particles finish their
			// lifetime.
			ParticleSystem.EmissionModule emission = _jetpackEffect.emission;
			emission.enabled = show;

			ParticleSystem.EmissionModule emission2 = _afterburnEffect.emission;
			emission2.enabled = show;
			
			if (show)
			{
				_jetpackEffect.Play();
			}
			else
			{
				_jetpackEffect.Stop();
			}
		}

		public void ShowJetpackDeathEffect(bool show)
		{
			// Leaves _showing and the audio ID alone, so once the flag is cleared, the next
			// Display call compares against the state from before the death effect.
			_jetPackDeathInProgress = show;

			ShowJetpackEffect(show: show);
		}
	}
}
