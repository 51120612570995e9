/*
 * Delegate type whose handlers receive the assists count as an int.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerAssistsChangedHandler(int assists);
}
