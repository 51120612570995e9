namespace Source.Game.UI.Gameplay
{
	/// <summary>
	/// The perk button is shown only in Spawned, and Spectating ends a running cooldown.
	/// </summary>
	public enum GameplayUIState
	{
		None,
		Ghosted,
		Spawned,
		SelectLoadout,
		Dead,
		Pending,
		Spectating,
		RoundOver,

		// Names other copies of the client use for the same values.
		Invalid = None,
	}
}
