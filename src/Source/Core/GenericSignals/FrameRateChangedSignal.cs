using SBM.DependencyInjection.Signals;

namespace Source.Core.GenericSignals
{
    /// <summary>
    /// Fired with the new target frame rate when the player changes it in the settings.
    /// </summary>
    public sealed class FrameRateChangedSignal : Signal<float>
    {
    }
}
