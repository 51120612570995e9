/*
 * Binds PickupVisualService to itself as NonLazy, so it is created without waiting for a request.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Installers;

namespace Source.Core.ZalbenexClientService;

public class PickupVisualServiceInstaller : MonoInstaller
{
    public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
    {
        container.BindSelf<PickupVisualService>().NonLazy();
    }
}
