/*
 * Installer whose InstallBindings is empty, so adding it to a context registers nothing.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;

namespace Source.Game.Installers
{
	public sealed class MeshCombinerInstaller : MonoInstaller
	{
		public override void InstallBindings(IContainer container)
		{
		}
	}

}
