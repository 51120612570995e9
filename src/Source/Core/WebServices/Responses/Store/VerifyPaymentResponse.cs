/*
 * Json.NET shape of a purchase-verification reply: "data" carries the order id, as ulong, and the
 * transaction id, as a string.
 */
namespace Source.Core.WebServices.Responses.Store
{
    using Newtonsoft.Json;

    public class VerifyPurchaseResponseData
    {
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }

        [JsonProperty("transaction_id")]
        public string TransactionID { get; set; }
    }

    public class VerifyPurchaseResponse : Response
    {
        [JsonProperty("data")]
        public VerifyPurchaseResponseData Data { get; set; }
    }
}
