/*
 * Unsealed signal carrying one integer, named for updating the health HUD.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Signals {
    public class UpdateHealthHUDSignal : Signal<int> { }
}
