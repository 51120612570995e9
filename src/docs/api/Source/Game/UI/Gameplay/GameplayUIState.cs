namespace Source.Game.UI.Gameplay
{
	public enum GameplayUIState
	{
		None,
		Ghosted,
		Spawned,
		SelectLoadout,
		Dead,
		Pending,
		Spectating,
		RoundOver
	}
}
