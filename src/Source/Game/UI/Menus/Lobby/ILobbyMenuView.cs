/*
 * Three lobby button kinds: Lobby 0, Summary 1, Scoreboard 2.
 */
namespace Source.Game.UI.Menus.Lobby
{
	public enum LobbyButtonType
	{
		Lobby,
		Summary,
		Scoreboard
	}
}
