namespace Source.Game.UI.Gameplay
{
	public enum GameplayInputType
	{
		None,
		SelectPrimary,
		SelectSecondary,
		ActivatePerk
	}
}
