namespace NorviRio.Core
{
	/// <summary>
	/// The first byte of a ScoreAward message as the client reads it: the ScoreType the server wrote.
	/// </summary>
	public enum AwardMessageType
	{
		KillAward = ScoreType.Action,
		Medal = ScoreType.Medal,
	}
}
