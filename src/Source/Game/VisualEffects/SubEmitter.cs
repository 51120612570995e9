/*
 * Pools wrappers around single particle systems. SubEmitterFactory hands out SubEmitter instances,
 * CreateEmitter instantiates the prefab from its SubEmitterData under a parent, and Emit bursts
 * the emission count from that data. CreateEmitter must run before Emit, which uses both the
 * stored instance and the stored data.
 */
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using Source.Game.Data;
using UnityEngine;

namespace Source.Game.VisualEffects
{
	internal sealed class SubEmitterFactory : ObjectFactory<SubEmitter>
	{
		internal SubEmitterFactory(SBM.DependencyInjection.Containers.IContainer container, int initialSize = 10) : base(container: container,
		                                                                                                                 initialSize: initialSize)
		{
			
		}
	}
	
	internal class SubEmitter : Poolable
	{
		private ISBMLog _logger;
		
		private ParticleSystem _particleSystem;
		private SubEmitterData _data;
	
		public SubEmitter(ISBMLog logger)
		{
			_logger = logger;
		}

		public void CreateEmitter(SubEmitterData data, Transform parent)
		{
			_data = data;
		
			_particleSystem = Object.Instantiate(original: _data.ParticleSystem, 
			                                     parent: parent);

			if (_particleSystem != null)
			{
				_particleSystem.transform.Reset();
			}
			else
			{
				_logger.LogError(message: "Unable to create particle system!");
			}
		}

		public void Emit()
		{
			// Emits the whole count at once, apart from the system's own emission settings.
			_particleSystem.Emit(count: _data.EmissionCount);
		}
	}
}
