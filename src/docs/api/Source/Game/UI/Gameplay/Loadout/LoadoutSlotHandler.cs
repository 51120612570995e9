/*
 * Callback signature that passes one LoadoutSlotView to each subscribed method.
 */
namespace Source.Game.UI.Gameplay.Loadout
{
	public delegate void LoadoutSlotHandler(LoadoutSlotView slot);
}
