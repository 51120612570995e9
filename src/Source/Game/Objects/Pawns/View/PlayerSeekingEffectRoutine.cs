/*
 * Mutable struct pairing a PlayerSeeker with an SBMCoroutine in public fields.
 */
using SBM;
using Source.Game.UI.Gameplay;

namespace Source.Game.Objects.Pawns.View
{
    public struct PlayerSeekingEffectRoutine
    {
        public PlayerSeeker PlayerSeeker;
        public SBMCoroutine Routine;
    }
}
