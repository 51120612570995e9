using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    /// <summary>
    /// Signal used to trigger state change events.
    /// </summary>
    public sealed class GameplayUIStateChangeSignal : Signal<GameplayUIState> { }
}
