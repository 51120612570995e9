namespace Source.Game.UI.Gameplay
{
	/// <summary>
	/// PerkButtonDisplay fires ActivatePerk when its button is pressed.
	/// </summary>
	public enum GameplayInputType
	{
		None,
		SelectPrimary,
		SelectSecondary,
		ActivatePerk,

		// Names other copies of the client use for the same values.
		PrimaryWeapon = SelectPrimary,
		SecondaryWeapon = SelectSecondary,
	}
}
