/*
 * Parameterless signal named for resetting the health HUD; it carries no data.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Signals {
    public sealed class ResetHealthHUDSignal : Signal { }
}
