/*
 * A signal carrying two float values about a mouse sensitivity change.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.InputDevices
{
    public sealed class MouseSensitivityChangedSignal : Signal<float, float>
    {
    }
}
