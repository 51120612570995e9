/*
 * Delegate type taking no arguments and returning nothing.
 */
namespace Source.Game.Objects.Pawns.Client
{
	public delegate void PawnDespawnedHandler();
}
