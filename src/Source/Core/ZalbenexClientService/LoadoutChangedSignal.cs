/*
 * Signal type carrying an int followed by an array of LoadoutInfo.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public sealed class LoadoutChangedSignal : Signal<int, LoadoutInfo[]>
{
}
