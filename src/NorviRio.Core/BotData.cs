namespace NorviRio.Core
{
	/// <summary>
	/// The catalogue entry a bot player was created from.
	/// </summary>
	public sealed class BotData
	{
	}
}
