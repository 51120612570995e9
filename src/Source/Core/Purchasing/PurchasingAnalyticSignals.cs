/*
 * Declares the analytics signals for purchase initialization, authorization and finalization, each
 * carrying the payload types given in its generic arguments.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.Purchasing 
{
    public class PurchaseInitializeAnalyticsSignal : Signal<int> { }

    public class PurchaseAuthorizedAnalyticsSignal : Signal<ulong, int, bool> { }

    public class PurchaseFinalizedAnalyticsSignal : Signal<int> { }
}
