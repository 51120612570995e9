namespace Source.Game.UI.Gameplay.Trajectory
{
    using SBM.DependencyInjection.Signals;

    /// <summary>
    /// Update Fire Trajectory Signal is a signal that provides a callback for updating the trajectory UI.
    /// </summary>
    public sealed class UpdateFireTrajectorySignal : Signal<FireTrajectory>
    {
    }
}
