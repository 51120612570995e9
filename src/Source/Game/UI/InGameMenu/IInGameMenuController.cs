namespace Source.Game.UI.InGameMenu
{
	/// <summary>
	/// Opens and closes the in-game menu (and the chat and emoji menus from it) on the menu button and
	/// the game's state changes.
	/// </summary>
	public interface IInGameMenuController
	{
	}
}
