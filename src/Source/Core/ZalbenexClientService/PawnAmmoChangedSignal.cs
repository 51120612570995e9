/*
 * Signal type carrying a bool followed by a float, in that order.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public sealed class PawnAmmoChangedSignal : Signal<bool, float>
{
}
