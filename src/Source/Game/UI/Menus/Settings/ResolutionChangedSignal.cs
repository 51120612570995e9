/*
 * Signal carrying a ResolutionData and a bool; it declares nothing else.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class ResolutionChangedSignal : Signal<ResolutionData, bool>
    {
    }
}
