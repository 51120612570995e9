/*
 * Builds and replays one configured visual effect. Configure creates a container GameObject, an
 * optional explosion light and one pooled SubEmitter per emitter entry, and records the longest
 * particle duration. Play activates and places the container, bursts every emitter and shows the
 * light. Tick deactivates the container once that duration has passed, and Release destroys the
 * container and light and returns the emitters to their factory.
 */
using System.Collections.Generic;
using System.Linq;
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using SBM.Tickers;
using Source.Game.Data;
using Source.Game.Graphics;
using UnityEngine;

namespace Source.Game.VisualEffects
{
	public sealed class VisualEffect : Poolable, IVisualEffect
	{
		private ISBMLog
			_logger;

		private IVisualEffectData
			_effect;

		private IFactory<SubEmitter> _subEmitterFactory;
		
		private GameObject 
			_visualEffectContainer;

		private Transform
			_visualEffectTransform;

		private List<SubEmitter> 
			_emitters;

		/// <summary>
		/// _duration is the longest main duration among the emitters' particle systems; together
		/// with _startTime from Play, it decides IsFinished.
		/// </summary>
		private float
			_duration,
			_startTime;

		private int
			_numEmitters;

		private AnimatedPointLight
			_explosionLightInstance;

		/// <summary>
		/// Set by Play and cleared by Tick or Stop, so Tick hides the container only once per play.
		/// </summary>
		private bool
			_played;

		internal VisualEffect(ISBMLog logger, IFactory<SubEmitter> subEmitterFactory)
		{
			_logger = logger;
			
			_subEmitterFactory = subEmitterFactory;
			
			if (_subEmitterFactory == null)
			{
				_logger.LogError(message: "Sub emitter factory reference not injected!");
			}
		}

		public IVisualEffectData Effect { get { return _effect; } }
		
		public bool IsFinished
		{
			get
			{
				// With a duration of 2 started at time 10, this stays false until Time.time passes
				// 12.
				return Time.time > _startTime + _duration;
			}
		}

		public Transform Transform
		{
			get
			{
				return _visualEffectTransform;
			}
		}

		public void Configure(IVisualEffectData effect)
		{
			_effect = effect;
			_emitters = new List<SubEmitter>();

			if (_effect != null)
			{
				_visualEffectContainer = new GameObject(name: effect.Name);
				_visualEffectTransform = _visualEffectContainer.transform;

				if (_effect.ExplosionLight != null)
				{
					_explosionLightInstance = GameObject.Instantiate(original: _effect.ExplosionLight,
					                                                 parent: _visualEffectTransform);
				}
				
				if (_subEmitterFactory != null)
				{
					List<SubEmitterData> emitterData = _effect.Emitters;

					_numEmitters = emitterData.Count;
					
					if (emitterData != null && _numEmitters > 0)
					{
						for (var i = 0; i < _numEmitters; ++i)
						{
							SubEmitterData subEmitterData = emitterData[index: i];
							
							SubEmitter emitter = _subEmitterFactory.Spawn();
							
							emitter.CreateEmitter(data: subEmitterData, parent: _visualEffectTransform);
							
							_emitters.Add(item: emitter);

							if (subEmitterData.ParticleSystem != null)
							{
								// Keeps the maximum: emitters lasting 1.2 and 2.0 seconds give
								// 2.0.
								_duration = Mathf.Max(a: _duration, b: subEmitterData.ParticleSystem.main.duration);
							}
						}
					}
				}
			}
		}

		public override void Release()
		{
			base.Release();

			if (_visualEffectContainer != null)
			{
				// Destroying the container also destroys the emitters' particle systems, which
				// were instantiated as its children.
				Object.Destroy(obj: _visualEffectContainer);
			}

			if (_subEmitterFactory != null && 
			    _emitters != null && 
			    _emitters.Count > 0)
			{
				for (var i = 0; i < _emitters.Count; ++i)
				{
					SubEmitter emitter = _emitters[index: i];
					
					// The emitter objects go back to the sub-emitter pool, where other effects can
					// reuse them.
					_subEmitterFactory.Despawn(value: emitter);
				}

				_emitters.Clear();
			}

			if (_explosionLightInstance != null)
			{
				Object.Destroy(obj: _explosionLightInstance.gameObject);
			}
		}

		public void Tick()
		{
			// Deactivating the container hides every emitter and the light in one step; the next
			// Play activates it again.
			if (_played.Equals(obj: true) && IsFinished.Equals(obj: true) && _visualEffectContainer != null)
			{
				_visualEffectContainer.SetActive(value: false);
				
				if (_explosionLightInstance != null)
				{
					_explosionLightInstance.HideLight();
				}
				
				_played = false;
			}
		}

		public int Play(Vector3 localPosition, Quaternion rotation)
		{
			_played = true;
			
			var hash = -1;
			
			if (_visualEffectContainer != null)
			{
				_visualEffectContainer.SetActive(value: true);
			}
			
			if (_visualEffectTransform != null)
			{
				_visualEffectTransform.localPosition = localPosition;

				_visualEffectTransform.localRotation = rotation;
			}

			// Uses the count recorded in Configure, so Configure must run first.
			for (var i = 0; i < _numEmitters; ++i)
			{
				SubEmitter emitter = _emitters[index: i];
				
				emitter.Emit();
			}

			if (_explosionLightInstance != null)
			{
				_explosionLightInstance.enabled = true;
				
				_explosionLightInstance.Transform.localPosition = Vector3.zero;

				// Offsets the light 1.8 units along the container's x and y axes: unrotated this
				// gives (1.8, 1.8, 0), and turned 180 degrees about z it gives (-1.8, -1.8, 0).
				_explosionLightInstance.Transform.localPosition +=
					new Vector3(x: _visualEffectTransform.right.x * 1.8f,
					            y: _visualEffectTransform.up.y * 1.8f,
					            z: 0f);
				
				_explosionLightInstance.ShowLight(hideAutomatically: true);
			}
			
			// Recorded last, so IsFinished counts from this call.
			_startTime = Time.time;
			
			return hash;
		}

		public void Stop(int hash)
		{
			_played = false;
		}
	}
	
	public sealed class VisualEffectFactory : ObjectFactory<VisualEffect>
	{
		public VisualEffectFactory(SBM.DependencyInjection.Containers.IContainer container, int initialSize = 10)
			: base(container: container, initialSize: initialSize)
		{
			
		}
	}
}
