namespace NorviRio.Unity.Editor
{
	/// <summary>
	/// Whether a navigation waypoint is walked to or flown to.
	/// </summary>
	public enum NavWaypointType
	{
		/// <summary>
		/// Ground is the zero value, which an unset field of this type holds.
		/// </summary>
		Ground,
		Flying,
	}
}
