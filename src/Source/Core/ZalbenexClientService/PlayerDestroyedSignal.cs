/*
 * Signal type whose only payload is a single PlayerFacade reference.
 */
using SBM.DependencyInjection.Signals;
using Source.Game.Objects.Players.Client;

namespace Source.Core.ZalbenexClientService;

public class PlayerDestroyedSignal : Signal<PlayerFacade>
{
}
