/*
 * Delegate type whose handlers receive one Gib3d and return nothing.
 */
namespace Source.Game.Objects
{
	public delegate void GibDespawnCompleteDelegate(Gib3d gib);
}
