/*
 * Serializable record pairing a pawn flag with an audio event and a numeric id.
 */
using System;
using Source.Core.Audio;
using Source.Game.Objects.Pawns.Client;

namespace Source.Game.Objects.Pawns.View
{
    [Serializable]
    public class PawnFlagAudio
    {
        public PawnFlag Flag;
        public AudioEvent EffectAudio;
        public int EffectAudioId;
    }
}
