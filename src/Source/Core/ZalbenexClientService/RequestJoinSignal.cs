/*
 * Signal type whose only payload is a NorviRio.Core GameTeam value.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class RequestJoinSignal : Signal<GameTeam>
{
}
