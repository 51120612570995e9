/*
 * Registers SBMScreenRect with the container as one shared instance, marked NonLazy.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;

public class SBMScreenRectInstaller : MonoInstaller
{
    public override void InstallBindings(IContainer container)
    {
        container.Bind<SBMScreenRect>().AsSingle<SBMScreenRect>().NonLazy();
    }
}
