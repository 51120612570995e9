using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Store
{
    public class VerifyPurchasePayloadData
    {        
        // The Steam Auth Receipt 
        [JsonProperty("receipt")]
        public string Receipt { get; set; }
        
        // Retailer or Store Provider
        // i.e. Steam, Apple, Android
        [JsonProperty("retailer")]
        public string Retailer { get; set; }
        
        // BundleID the player has bought
        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }
        
        // Order ID as a unique number from steam
        [JsonProperty("order_id")]
        public ulong OrderID { get; set; }
        
        // Transaction ID as a unique number from steam
        [JsonProperty("transaction_id")]
        public string TransactionID { get; set; }
        
        // Steam User ID
        [JsonProperty("user_retailer_id")]
        public ulong SteamID { get; set; }
    }

    public class VerifyPurchasePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
        
        [JsonProperty("data")]
        public VerifyPurchasePayloadData Data { get; set; }
    }
}
