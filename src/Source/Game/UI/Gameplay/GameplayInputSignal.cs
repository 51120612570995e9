using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    /// <summary>
    /// Signals for input changes.
    /// </summary>
    public sealed class GameplayInputSignal : Signal<GameplayInputType> { }
}
