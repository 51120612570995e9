using SBM.DependencyInjection.Signals;
using SBM.DependencyInjection.Binding;

namespace Source.Game.UI.Menus.Settings
{
    public class ShowVirtualControlsSignal : Signal<bool>
    {
    }
}
