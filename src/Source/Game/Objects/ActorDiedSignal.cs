/*
 * Signal that carries a Vector2D and two bools; ActorFacadeInstaller registers it.
 */
using SBM.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Game.Objects
{
    public sealed class ActorDiedSignal : Signal<Vector2D, bool, bool>
    {

    }
}
