using System.Globalization;

namespace SBM.Utility
{
    /// <summary>
    /// Cached strings for the numbers shown every frame (scores, timers), to avoid allocating them again.
    /// </summary>
    public static class LUTUtility
    {
        private const int Size = 1000;
        private const int MinuteSize = 3600;

        private static readonly string[] Numbers = new string[Size];
        private static readonly string[] MinutesAndSeconds = new string[MinuteSize];

        /// <summary>
        /// The value as a string; values 0 to 999 come from the table.
        /// </summary>
        public static string GetIntStringFromLUT(this int value)
        {
            if (value < 0 || value >= Size)
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            return Numbers[value] ?? (Numbers[value] = value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Seconds as "m:ss"; values up to an hour come from the table.
        /// </summary>
        public static string GetMinuteAndSecondsString(int seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }

            if (seconds >= MinuteSize)
            {
                return Format(seconds);
            }

            return MinutesAndSeconds[seconds] ?? (MinutesAndSeconds[seconds] = Format(seconds));
        }

        private static string Format(int seconds)
        {
            return (seconds / 60).ToString(CultureInfo.InvariantCulture) + ":" + (seconds % 60).ToString("00", CultureInfo.InvariantCulture);
        }
    }
}
