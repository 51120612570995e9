namespace Source.Game.UI.Gameplay.Trajectory
{
    using SBM.DependencyInjection.Signals;

    /// <summary>
    /// Toggle Fire Trajectory Signal which provides a callback for toggling the visibility of the display UI.
    /// </summary>
    public sealed class ToggleFireTrajectorySignal : Signal<bool>
    {
    }
}
