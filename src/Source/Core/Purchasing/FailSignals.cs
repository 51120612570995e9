/*
 * Declares two purchase signals: a deferred-purchase signal with no payload, and a failure signal
 * that carries a PurchaseFailState.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.Purchasing 
{
    public class PurchaseDeferredSignal : Signal { }

    public class PurchaseFailureSignal : Signal<PurchaseFailState> { }
}
