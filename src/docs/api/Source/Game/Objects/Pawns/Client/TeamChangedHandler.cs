/*
 * Callback signature that receives one GameTeam value as its only argument.
 */
using NorviRio.Core;

namespace Source.Game.Objects.Pawns.Client
{
	public delegate void TeamChangedHandler(GameTeam team);
}
