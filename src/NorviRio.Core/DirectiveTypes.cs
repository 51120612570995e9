namespace NorviRio.Core
{
	/// <summary>
	/// Kinds of directive (a player's round goals).
	/// </summary>
	public enum DirectiveArchetype
	{
		Soldier,
		Journeyman,
		Champion,
		Ally,
		Commander,
	}

	/// <summary>
	/// What a directive's goal is filtered by.
	/// </summary>
	public enum DirectiveSubtype
	{
		None,
		GameModeType,
		WeaponAffiliation,
		WeaponType,
		DamageType,
	}
}
