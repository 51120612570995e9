/*
 * Signal that carries a NavigationEventType, such as GameBack, to its registered listeners.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Navigation
{
    public sealed class NavigationBarSignal : Signal<NavigationEventType>
    {
    }
}
