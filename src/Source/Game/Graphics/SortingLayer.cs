/*
 * Sixteen layers with implicit values 0 to 15, from Landscape to Debug in declared order.
 */
namespace Source.Game.Graphics
{
    public enum SortingLayer
    {
        Landscape, Background, Powerups, Default,
        BackgroundProp, Avatars, Projectiles, ForegroundProp,
        ProjectileTrails, VisualEffects, Foreground, MuzzleFlash,
        AvatarUI, UI, JetpackFX, Debug
    }
}
