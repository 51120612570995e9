/*
 * Signal type whose only payload is a RoundEndStats object, passed by reference.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public sealed class RoundStatsReceivedSignal : Signal<RoundEndStats>
{
}
