/*
 * Signal type carrying an int followed by a bool, in that order.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class LoadoutConfirmedSignal : Signal<int, bool>
{
}
