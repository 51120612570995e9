/*
 * Request body for redeeming a purchase, sent with "auth"; its "data" object pairs a numeric ulong
 * order ID with a transaction ID kept as a string.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public class RedeemPurchasePayloadData
    {
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }
        
        [JsonProperty("transaction_id")]
        public string TransactionID { get; set; }
    }

    public class RedeemPurchasePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
        
        [JsonProperty("data")]
        public RedeemPurchasePayloadData Data { get; set; }
    }
}
