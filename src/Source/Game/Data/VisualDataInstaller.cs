/*
 * Binds IVisualDataService to a single VisualDataService instance, marked NonLazy, when the
 * container installs bindings.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;

namespace Source.Game.Data
{
    public class VisualDataInstaller : MonoInstaller
    {
        public override void InstallBindings( IContainer container )
        {
            container.Bind<IVisualDataService>().AsSingle<VisualDataService>().NonLazy();
        }
    }
}
