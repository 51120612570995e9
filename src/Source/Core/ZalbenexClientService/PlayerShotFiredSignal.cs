/*
 * Signal type whose only payload is a single PawnFacade reference.
 */
using SBM.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;

namespace Source.Core.ZalbenexClientService;

public sealed class PlayerShotFiredSignal : Signal<PawnFacade>
{
}
