/*
 * Signal type carrying a BasePlayerController, two strings and a ushort, in order.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public sealed class ChatMessageReceivedSignal : Signal<BasePlayerController, string, string, ushort>
{
}
