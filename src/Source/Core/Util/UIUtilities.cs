namespace Source.Core.Util
{
    /// <summary>
    /// Text helpers of the menus.
    /// </summary>
    public static class UIUtilities
    {
        /// <summary>
        /// A duration in seconds as a clock: "H:MM:SS" from an hour up, "M:SS" below (negative counts as zero).
        /// </summary>
        public static string ToDisplayTime(this int seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }

            int hours = seconds / 3600;
            int minutes = seconds / 60 % 60;
            int secs = seconds % 60;

            return hours > 0
                ? string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs)
                : string.Format("{0}:{1:00}", minutes, secs);
        }
    }
}
