/*
 * Declares the purchase success signal, whose payload is a StoreBundleData.
 */
using SBM.DependencyInjection.Signals;
using SBM.WebServices.Data;

namespace Source.Core.Purchasing {
    public class PurchaseSuccessSignal : Signal<StoreBundleData> { }
}
