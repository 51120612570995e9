/*
 * Delegate type whose handlers receive the kills count as an int.
 */
namespace Source.Game.Objects.Players.Client
{
	public delegate void PlayerKillsChangedHandler(int kills);
}
