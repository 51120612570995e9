/*
 * Four reward kinds: Badge 0, Mod 1, WeaponBlueprint 2, PerkBlueprint 3.
 */
namespace Source.Game.UI.Menus.BountyBoxOpen
{
	public enum BountyRewardType
	{
		Badge,
		Mod,
		WeaponBlueprint,
		PerkBlueprint
	}
}
