namespace Source.Core.Util
{
	/// <summary>
	/// Text helpers for the menus.
	/// </summary>
	public static class UIUtilities
	{
		/// <summary>
		/// A number of seconds as "m:ss", "h:mm:ss", or "Nd h:mm:ss" from a day on.
		/// </summary>
		public static string ToDisplayTime(this int seconds)
		{
			if (seconds < 0)
			{
				seconds = 0;
			}
			int days = seconds / 86400;
			int hours = seconds / 3600 % 24;
			int minutes = seconds / 60 % 60;
			int rest = seconds % 60;
			if (days > 0)
			{
				return string.Format("{0}d {1}:{2:00}:{3:00}", days, hours, minutes, rest);
			}
			return hours > 0 ? string.Format("{0}:{1:00}:{2:00}", hours, minutes, rest) : string.Format("{0}:{1:00}", minutes, rest);
		}
	}
}
