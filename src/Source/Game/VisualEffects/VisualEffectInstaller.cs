/*
 * Registers the visual effect types with the dependency container. It creates two pools, binds
 * VisualEffect and SubEmitter as transient, and binds the pools as the single instances of their
 * factory interfaces. VisualEffectService becomes the single IVisualEffectService.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.VisualEffects
{
	public sealed class VisualEffectInstaller : MonoInstaller
	{
		[SerializeField]
		private int 
			_visualEffectDefaultSize;

		public override void InstallBindings(IContainer container)
		{
			VisualEffectFactory visualEffectFactory =
				new VisualEffectFactory(container: container,
				                        initialSize: _visualEffectDefaultSize);

			// Both pools take the same _visualEffectDefaultSize, so effects and sub-emitters start
			// with equal initial sizes.
			SubEmitterFactory subEmitterFactory = new SubEmitterFactory(container: container,
			                                                            initialSize: _visualEffectDefaultSize);
			
			container.Bind<VisualEffect>().AsTransient<VisualEffect>();
			
			container.Bind<SubEmitter>().AsTransient<SubEmitter>();
			
			container.Bind<SBM.DependencyInjection.Factories.IFactory<VisualEffect>>()
			         .AsSingle<VisualEffectFactory>(instance: visualEffectFactory);

			container.Bind<SBM.DependencyInjection.Factories.IFactory<SubEmitter>>()
			         .AsSingle<SubEmitterFactory>(instance: subEmitterFactory);

			container.Bind<IVisualEffectService>().AsSingle<VisualEffectService>().NonLazy();
		}
	}
}
