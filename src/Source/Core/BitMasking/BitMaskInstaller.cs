/*
 * Binds IBitMask to the concrete BitMask through the container's AsTransient binding.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;


namespace Source.Core.BitMasking
{
    public sealed class BitMaskInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.Bind<IBitMask>()
                .AsTransient<BitMask>();
        }
    }
}
