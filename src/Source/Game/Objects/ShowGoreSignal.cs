namespace Source.Game.Objects
{
    using SBM.DependencyInjection.Signals;

    /// <summary>
    /// Notifies listeners whether gore should be shown
    /// </summary>
    public sealed class ShowGoreSignal : Signal<bool>
    {
    }
}
