/*
 * Payloadless signal type, where the event is identified by the type alone.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class SpectateRequestGrantedSignal : Signal
{
}
