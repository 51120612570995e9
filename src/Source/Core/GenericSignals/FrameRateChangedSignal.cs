using SBM.DependencyInjection.Signals;

namespace Source.Core.GenericSignals
{
    /// <summary>
    /// Fired with the frame rate the player picked in the gameplay settings.
    /// </summary>
    public sealed class FrameRateChangedSignal : Signal<float>
    {

    }
}
