/*
 * Signal that carries a Vector2 and a bool; ActorFacadeInstaller registers it.
 */
using SBM.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Game.Objects
{
    public sealed class ActorCurrentVelocitySignal : Signal<Vector2, bool>
    {

    }
}
