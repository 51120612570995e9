/*
 * Signal type whose subscribers receive a single int value when it fires.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class RequestLoadoutSignal : Signal<int>
{
}
