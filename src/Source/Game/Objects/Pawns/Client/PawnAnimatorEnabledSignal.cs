/*
 * Declares an empty Signal subclass that is told apart only by its type.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.Objects.Pawns.Client
{
    public sealed class PawnAnimatorEnabledSignal : Signal
    {
    }
}
