/*
 * Signal type whose subscribers receive two int values, in the declared order.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class AvatarChangedMessageReceivedSignal : Signal<int, int>
{
}
