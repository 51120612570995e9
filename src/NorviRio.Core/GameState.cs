namespace NorviRio.Core
{
	/// <summary>
	/// Phases of a match, in the order a round goes through them.
	/// </summary>
	public enum GameState
	{
		Idle,
		LoadArena,
		Starting,
		Skirmish,
		Progress,
		Overtime,
		SuddenDeath,
		GameOver,
		Ended,
	}
}
