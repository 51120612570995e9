/*
 * Carries whether the weapon buttons should be shown on the HUD.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class ShowHUDSignal : Signal<bool>
    {

    }
}
