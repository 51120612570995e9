/*
 * Two states for an equip button's text: Equip is 0, Equipped is 1.
 */
namespace Source.Game.UI.Menus.Armory
{
	public enum EquipButtonTextState
	{
		Equip,
		Equipped
	}
}
