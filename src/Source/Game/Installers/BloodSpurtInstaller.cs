/*
 * Registers a single blood-spurt factory, whose constructor arguments are the serialized squib
 * prefab and the number 10. It also registers a single squib service, which is marked NonLazy.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using Source.Game.Factories;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Installers
{
	public sealed class BloodSpurtInstaller : MonoInstaller
	{
		[SerializeField]
		private BloodSquib _bloodSquibPrefab;
		
		public override void InstallBindings(IContainer container)
		{
			container.Bind<BloodSpurtFactory>()
				.AsSingle<BloodSpurtFactory>()
				.WithArguments(_bloodSquibPrefab, 10);
			
			container.Bind<BloodSquibService>()
				.AsSingle<BloodSquibService>()
				.NonLazy();
		}
	}

}
