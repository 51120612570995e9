/*
 * Delegate type whose handlers receive the score as an int.
 */
namespace Source.Game.Objects.Players.Client
{
	public delegate void PlayerScoreChangedHandler(int score);
}
