using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.CozyBar
{
    /// <summary>
    /// Signal that is send when the user selects the Cozy Bar View
    /// </summary>
    public sealed class CozyBarPressedSignal : Signal
    {
    }
}
