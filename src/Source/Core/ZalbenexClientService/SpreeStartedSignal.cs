/*
 * Signal type carrying a BasePlayerController followed by an int value.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public sealed class SpreeStartedSignal : Signal<BasePlayerController, int>
{
}
