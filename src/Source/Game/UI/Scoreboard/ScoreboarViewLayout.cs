namespace Source.Game.UI.Scoreboard
{
	/// <summary>
	/// OnePanel and TwoPanel share the values of FreeForAll and TwoTeam, so a switch cannot list
	/// both names of one value as separate cases.
	/// </summary>
	public enum ScoreboardViewLayout
	{
		FreeForAll,
		TwoTeam,

		// Names other copies of the client use for the same values.
		OnePanel = FreeForAll,
		TwoPanel = TwoTeam,
	}
}
