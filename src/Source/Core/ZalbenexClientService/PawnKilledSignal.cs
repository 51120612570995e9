/*
 * Signal type carrying two BasePlayerController references and then a KillInfo.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class PawnKilledSignal : Signal<BasePlayerController, BasePlayerController, KillInfo>
{
}
