/*
 * Four mod entry header states, Off at 0 through NotEnoughIngredients at 3.
 */
namespace Source.Game.UI.Menus.Armory
{
	public enum ModEntryHeaderState
	{
		Off,
		LevelRequired,
		Equipped,
		NotEnoughIngredients
	}
}
