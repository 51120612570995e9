namespace NorviRio.Core
{
	/// <summary>
	/// How a bot plays.
	/// </summary>
	public enum BotBehavior
	{
		Easy,
		Medium,
		Hard,
		Still,
		Jumping,
		Quiet,
	}
}
