/*
 * Delegate type whose handlers receive a Ragdoll and return nothing.
 */
namespace Source.Game.Objects
{
	public delegate void RagdollDespawnBeginEvent(Ragdoll doll);
}
