/*
 * Delegate type whose handlers receive a bool, isReady, and return nothing.
 */
namespace Source.Game.Objects.Players.Client
{
	public delegate void PlayerIsReadyChangedHandler(bool isReady);
}
