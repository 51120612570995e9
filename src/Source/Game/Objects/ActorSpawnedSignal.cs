/*
 * Signal that carries three bools; ActorFacadeInstaller registers it.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.Objects
{
    public sealed class ActorSpawnedSignal : Signal<bool, bool, bool>
    {

    }
}
