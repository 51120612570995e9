/*
 * Request body that starts a store purchase; its "data" object names the retailer, the buyer's
 * retailer account ID, the bundle and a language, and travels with "auth".
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Store
{
    /// <summary>
    /// SteamID is a ulong, so a full 64-bit account number is written as a JSON number; retailer
    /// and language are free strings with no check here.
    /// </summary>
    public class InitializePurchasePayloadData
    {
        // Retailer or Store Provider
        // i.e. Steam, Apple, Android
        [JsonProperty("retailer")]
        public string Retailer { get; set; }
        
        // Steam User ID
        [JsonProperty("user_retailer_id")]
        public ulong SteamID { get; set; }
        
        // Bundle In Store To Purchase
        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }
        
        // Language
        [JsonProperty("language")]
        public string Language { get; set; }
    }

    public class InitializePurchasePayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
        
        [JsonProperty("data")]
        public InitializePurchasePayloadData Data { get; set; }
    }
}
