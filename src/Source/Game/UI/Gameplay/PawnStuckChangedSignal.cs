/*
 * A signal type carrying a projectile facade, an integer and a boolean.
 */
using Source.Game.Objects.Projectiles;
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    public sealed class PawnStuckChangedSignal : Signal<ProjectileFacade, int, bool>
    {
    }
}
