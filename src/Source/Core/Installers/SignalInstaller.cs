/*
 * Registers the frame-rate-changed and menu-button-pressed signals under their own types, so other
 * classes can have them injected.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using Source.Core.GenericSignals;
using Source.Game.InputDevices;

namespace Source.Core.Installers
{
    public sealed class SignalInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.BindSelf<MenuButtonPressedSignal>();

            container.BindSelf<FrameRateChangedSignal>();
        }
    }
}
