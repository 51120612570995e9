using SBM.DependencyInjection.Signals;
using SBM.DependencyInjection.Binding;


namespace Source.Game.UI.Menus.Settings
{
    public sealed class ShowImmersionModeSignal : Signal<bool>
    {
    }
}
