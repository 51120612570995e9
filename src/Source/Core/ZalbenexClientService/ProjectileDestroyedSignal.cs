/*
 * Signal type whose only payload is a single ProjectileFacade reference.
 */
using SBM.DependencyInjection.Signals;
using Source.Game.Objects.Projectiles;

namespace Source.Core.ZalbenexClientService;

public sealed class ProjectileDestroyedSignal : Signal<ProjectileFacade>
{
}
