/*
 * Defines a distinct signal type that carries a single int payload, adding no members of its own.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Menus
{
    public class BountyAwardSignal : Signal<int>
    {
    }
}
