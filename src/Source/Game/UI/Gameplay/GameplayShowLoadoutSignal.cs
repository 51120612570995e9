using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    /// <summary>
    /// Signal used to toggle the Loadout UI.
    /// </summary>
    public sealed class GameplayShowLoadoutSignal : Signal { }
}
