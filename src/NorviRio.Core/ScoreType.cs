namespace NorviRio.Core
{
	/// <summary>
	/// What a score award is for: an action (kill, assist...) or a medal.
	/// </summary>
	public enum ScoreType
	{
		Action,
		Medal,
	}

	/// <summary>
	/// The action a score award is for.
	/// </summary>
	public enum ScoreActionType
	{
		None,
		Kill,
		Assist,
		Avenger,
		Savior,
		RobotKill,
	}
}
