/*
 * Delegate type whose handlers receive a bool, isHost, and return nothing.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerIsHostChangedHandler(bool isHost);
}
