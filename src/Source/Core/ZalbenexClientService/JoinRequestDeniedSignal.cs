/*
 * Signal type whose only payload is a JoinGameStatus from NorviRio.Server.
 */
using NorviRio.Server;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class JoinRequestDeniedSignal : Signal<JoinGameStatus>
{
}
