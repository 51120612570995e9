/*
 * Delegate type whose handlers receive a Ragdoll and return nothing.
 */
namespace Source.Game.Objects
{
	public delegate void RagdollDespawnComplete(Ragdoll doll);
}
