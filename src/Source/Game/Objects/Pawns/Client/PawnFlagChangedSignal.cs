/*
 * Signal type whose payload is a pawn flag and a bool.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.Objects.Pawns.Client
{
    public sealed class PawnFlagChangedSignal : Signal<PawnFlag, bool>
    {
        public PawnFlagChangedSignal()
        {
        }
    }
}
