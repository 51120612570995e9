/*
 * Signal type carrying two BasePlayerController references, a GameEntity and an int.
 */
using NorviRio.Core;
using Neon.Core.GameEngine;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class PlayerDamagedSignal : Signal<BasePlayerController, BasePlayerController, GameEntity, int>
{
    
}
