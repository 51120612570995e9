/*
 * Signal type whose subscribers receive a single string value when it fires.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class SendChatMessageSignal : Signal<string>
{
}
