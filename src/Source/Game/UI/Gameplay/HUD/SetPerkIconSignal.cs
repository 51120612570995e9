/*
 * Carries a perk's visual data, used to set the perk button's icon and audio.
 */
using SBM.DependencyInjection.Signals;
using Source.Game.Data;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class SetPerkIconSignal : Signal<PerkVisualData>
    {
        
    }
}
