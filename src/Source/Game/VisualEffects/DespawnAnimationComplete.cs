/*
 * Delegate type whose handlers receive a SpawnPod and return nothing.
 */
namespace Source.Game.VisualEffects
{
	public delegate void DespawnAnimationComplete(SpawnPod instance);
}
