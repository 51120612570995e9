/*
 * Registers no bindings; its only work is the DelayInject call for UIRootController and
 * SettingsControlsView in Start.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class SettingsUIInstaller : DelayInstaller
    {
        public override void InstallBindings(IContainer container)
        {
        }

        public void Start()
        {
            DelayInject<UIRootController, SettingsControlsView>();
        }
    }
}
