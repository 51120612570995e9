/*
 * Signal type carrying a BasePlayerController and a bool, in that order.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public sealed class ChatWindowToggledSignal : Signal<BasePlayerController, bool>
{
}
