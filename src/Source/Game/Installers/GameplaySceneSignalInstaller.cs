/*
 * Registers the gameplay-scene-visible signal under its own type, so scene objects can have it
 * injected.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using Source.Game.Signals;

namespace Source.Game.Installers
{
	public class GameplaySceneSignalInstaller : MonoInstaller
	{
		public override void InstallBindings(IContainer container)
		{
			container.BindSelf< GameplaySceneVisibleSignal>();
		}
	}

}
