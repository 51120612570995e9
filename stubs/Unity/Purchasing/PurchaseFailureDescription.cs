// Stand-in for Unity IAP's UnityEngine.Purchasing.Extension.PurchaseFailureDescription: what the store said about the last failed purchase.
namespace UnityEngine.Purchasing.Extension
{
    public sealed class PurchaseFailureDescription
    {
        /// <summary>
        /// Unity's constructor also takes productId and reason.
        /// </summary>
        public PurchaseFailureDescription(string message)
        {
            this.message = message;
        }

        public string message { get; }
    }
}
