/*
 * Delegate type whose handlers receive the deaths count as an int.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerDeathsChangedHandler(int deaths);
}
