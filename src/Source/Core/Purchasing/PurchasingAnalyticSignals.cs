using SBM.DependencyInjection.Signals;
using Source.Core.Analytics;
using Source.Game.Store;
using Source.Game.Methods.StoreMethods;

namespace Source.Core.Purchasing 
{
    public class PurchaseInitializeAnalyticsSignal : Signal<int> { }

    public class PurchaseAuthorizedAnalyticsSignal : Signal<ulong, int, bool> { }

    public class PurchaseFinalizedAnalyticsSignal : Signal<int> { }
}
