/*
 * Delegate type taking no arguments and returning nothing.
 */
namespace Source.Game.UI
{
	public delegate void CraftingAnimationComplete();
}
