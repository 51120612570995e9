/*
 * Creates a spawn-pod factory (from the prefab and the number 5) and a pawn spawn controller with
 * new, then binds those exact instances as singles.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using Source.Game.Factories;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Installers
{
	public sealed class SpawnControllerInstaller : MonoInstaller
	{
		[SerializeField] private SpawnPod _spawnPodPrefab;
		
		public override void InstallBindings(IContainer container)
		{
			SpawnPodFactory spawnPodFactory = new SpawnPodFactory(_spawnPodPrefab, 5);

			IPawnSpawnController pawnSpawnController = new PawnSpawnController();
			// The controller is bound under its interface, while the factory below is bound under
			// its concrete type.
			container.Bind<IPawnSpawnController>().AsSingle<IPawnSpawnController>(pawnSpawnController);

			container.Bind<SpawnPodFactory>().AsSingle<SpawnPodFactory>(spawnPodFactory);
		}
	}

}
