// Stand-in for Unity IAP's UnityEngine.Purchasing.Product, ProductDefinition, ProductMetadata and
// PurchaseEventArgs: a product the store knows, its receipt (none until a store pays) and a purchase event.
// A test may build a product with a receipt and hand a PurchaseEventArgs to a listener itself.
namespace UnityEngine.Purchasing
{
    public sealed class ProductDefinition
    {
        public ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; }
    }

    public sealed class ProductMetadata
    {
        public ProductMetadata(string localizedTitle)
        {
            this.localizedTitle = localizedTitle;
        }

        public string localizedTitle { get; }
    }

    public sealed class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata, string receipt, string transactionID)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.receipt = receipt;
            this.transactionID = transactionID;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string receipt { get; }
        public string transactionID { get; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public sealed class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }
}
