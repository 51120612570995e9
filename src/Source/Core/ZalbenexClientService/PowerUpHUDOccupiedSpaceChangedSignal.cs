/*
 * Signal type whose subscribers receive a single float value when it fires.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public sealed class PowerUpHUDOccupiedSpaceChangedSignal : Signal<float>
{
}
