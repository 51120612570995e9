namespace NorviRio.Core
{
	/// <summary>
	/// Score actions awarded around a kill.
	/// </summary>
	public enum AwardKillType
	{
		Invalid,
		Kill,
		Killed = Kill,
		Assist,
		Suicide,
		Avenger,
		Savior,
		SentryDestroyed,
		DroneDestroyed,
	}
}
