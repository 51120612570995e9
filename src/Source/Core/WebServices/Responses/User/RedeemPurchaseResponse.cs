/*
 * Json.NET shape of a redeemed-purchase reply: "data" holds the transaction id string and the
 * bundle id, and a sibling top-level "inventory" key lists the InventoryUpdate entries.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Payloads.Server;
    using Newtonsoft.Json;

    public class RedeemPurchaseResponseData
    {
        [JsonProperty("transaction_id")]
        public string TransactionID { get; set; }

        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }
    }

    public class RedeemPurchaseResponse : Response
    {
        [JsonProperty("data")]
        public RedeemPurchaseResponseData Data { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
