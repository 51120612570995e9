namespace Source.Game.UI.Scoreboard
{
	public enum ScoreboardViewLayout
	{
		FreeForAll,
		TwoTeam
	}
}
