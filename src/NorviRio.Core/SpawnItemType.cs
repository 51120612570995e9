namespace NorviRio.Core
{
	/// <summary>
	/// Kinds of pickup an item spawner produces.
	/// </summary>
	public enum SpawnItemType
	{
		None,
		Health,
		MediumHealth,
		Shields,
		DoubleDamage,
		Invisibility,
		PerkCharge,
		Unknown,
	}
}
