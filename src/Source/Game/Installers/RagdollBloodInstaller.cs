/*
 * Registers a single ragdoll-blood factory, whose constructor arguments are the serialized prefab
 * and the number 20.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using Source.Game.Factories;
using Source.Game.Objects;
using UnityEngine;

namespace Source.Game.Installers
{
	public sealed class RagdollBloodInstaller : MonoInstaller
	{
		[UnityEngine.SerializeField]
		private RagdollBlood _ragDollBloodPrefab;
		
		public override void InstallBindings(IContainer container)
		{
			container.Bind<RagdollBloodFactory>()
				.AsSingle<RagdollBloodFactory>()
				.WithArguments(_ragDollBloodPrefab, 20);
		}
	}
}
