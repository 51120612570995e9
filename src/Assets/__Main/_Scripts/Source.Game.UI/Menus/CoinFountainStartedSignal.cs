/*
 * Empty Signal subclass with no data; its type alone identifies the event.
 */
using SBM.DependencyInjection.Signals;

public sealed class CoinFountainStartedSignal : Signal
{
}
