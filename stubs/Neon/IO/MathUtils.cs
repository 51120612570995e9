// Stand-in for the float quantisation of the Neon engine's math helpers, where the NorviRio.Data net states
// find it (they import Neon.Core.IO and Neon.Core.Utils; Neon.Core.Utils is imported project-wide, where
// this name would clash with NorviRio.Core.MathUtils). A value is encoded to its nearest step, so that a full
// value decodes whole (the HUD and the input devices compare a full perk charge with 1).
using System;

namespace Neon.Core.IO
{
    public static class MathUtils
    {
        public static int EncodeFloat(float value, float precision)
        {
            return (int)System.Math.Round(value / precision);
        }

        public static int EncodeFloat(float value, float min, float max, float precision)
        {
            if (value < min || value > max)
                throw new ArgumentOutOfRangeException(nameof(value));
            if (max <= min)
                throw new ArgumentOutOfRangeException(nameof(max));
            value = (value - min) / (max - min);
            return EncodeFloat(value, precision);
        }

        public static float DecodeFloat(int encoded, float precision)
        {
            return (float)encoded * precision;
        }

        public static float DecodeFloat(int encoded, float min, float max, float precision)
        {
            if (max <= min)
                throw new ArgumentOutOfRangeException(nameof(max));
            float temp = DecodeFloat(encoded, precision);
            return min + (temp * (max - min));
        }
    }
}
