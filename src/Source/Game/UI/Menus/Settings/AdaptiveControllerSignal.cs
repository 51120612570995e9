/*
 * Declares a signal type whose payload is a single bool.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.Settings
{
    public class AdaptiveControllerSignal : Signal<bool>
    {

    }
}
