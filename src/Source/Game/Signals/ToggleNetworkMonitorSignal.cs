/*
 * A signal that carries a bool payload and declares no members of its own.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.Signals
{
    public class ToggleNetworkMonitorSignal : Signal<bool>
    {
    }
}
