/*
 * Signal type carrying an AwardMedalType followed by one int value.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class GameMedalSignal : Signal<AwardMedalType, int>
{
    
}
