/*
 * An installer whose InstallBindings adds no bindings to the container.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;

namespace Source.Game.Installers {
    public sealed class OptimizerInstaller : MonoInstaller {
        public override void InstallBindings(IContainer container) {
        }
    }
}
