/*
 * Signal type whose payload is a single bool.
 */
using SBM.DependencyInjection.Signals;


namespace Source.Game.UI.Menus
{
    public sealed class NavigationToggleSignal : Signal<bool> { }
}
