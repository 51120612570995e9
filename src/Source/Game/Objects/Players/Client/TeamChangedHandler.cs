/*
 * Delegate type whose handlers receive a GameTeam value and return nothing.
 */
using NorviRio.Core;

namespace Source.Game.Objects.Players.Client
{
	public delegate void TeamChangedHandler(GameTeam team);
}
