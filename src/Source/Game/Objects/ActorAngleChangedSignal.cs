/*
 * Signal that carries a single float; ActorFacadeInstaller registers it.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.Objects
{
    public sealed class ActorAngleChangedSignal : Signal<float>
    {

    }
}
