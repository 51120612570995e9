/*
 * Delegate type whose handlers receive one ProjectileFacade and return nothing.
 */
namespace Source.Game.Objects.Projectiles
{
	public delegate void ProjectileFacadeExploded(ProjectileFacade facade);
}
