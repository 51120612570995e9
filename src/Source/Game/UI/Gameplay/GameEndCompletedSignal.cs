using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    /// <summary>
    /// Signal used when the end of round stats are finished animating.
    /// </summary>
    public class GameEndCompletedSignal : Signal
    {
    }
}
