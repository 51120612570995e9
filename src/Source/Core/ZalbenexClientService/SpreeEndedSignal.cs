/*
 * Signal type carrying two BasePlayerController references, in the declared order.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public sealed class SpreeEndedSignal : Signal<BasePlayerController, BasePlayerController>
{
}
