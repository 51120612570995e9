/*
 * Json.NET shape of a purchase paid in game currency. PurchaseWithGameCurrencyResponse reads a
 * top-level "inventory" array of InventoryUpdate entries and a "data" object giving the bundle id,
 * the currency as an int and the amount of that currency left.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Payloads.Server;
    using Newtonsoft.Json;

    public class PurchaseWithGameCurrencyResponseData
    {
        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }

        [JsonProperty("currency")]
        public int Currency { get; set; }

        [JsonProperty("currency_amount_left")]
        public int CurrencyAmountLeft { get; set; }
    }

    public class PurchaseWithGameCurrencyResponse : Response
    {
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }

        [JsonProperty("data")]
        public PurchaseWithGameCurrencyResponseData Data { get; set; }
    }
}
