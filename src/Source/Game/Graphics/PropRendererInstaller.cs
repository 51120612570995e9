/*
 * Creates the prop renderer once, when the container installs, so its load subscriptions exist
 * before any arena loads.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;

namespace Source.Game.Graphics
{
    public class PropRendererInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.Bind<PropRenderer>().AsSingle<PropRenderer>().NonLazy();
        }
    }
}
