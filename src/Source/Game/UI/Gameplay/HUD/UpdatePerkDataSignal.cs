/*
 * Carries the current perk data, read for cooldown length and ID.
 */
using SBM.DependencyInjection.Signals;
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class UpdatePerkDataSignal : Signal<Perk>
    {
        
    }
}
