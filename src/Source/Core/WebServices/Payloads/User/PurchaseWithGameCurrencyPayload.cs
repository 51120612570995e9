using System;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public class PurchaseWithGameCurrencyPayloadData
    {
        // Type of Currency to be Used to Purchase with (gems, gold, etc)
        [JsonProperty("currency")]
        public int Currency { get; set; }
        
        [JsonProperty("bundle_id")]
        public int BundleID { get; set; }
    }

    public class PurchaseWithGameCurrencyPayload : Payload
    {
        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
        
        // Body in the Request to Purchase a Bundle with Game Currency
        [JsonProperty("data")]
        public PurchaseWithGameCurrencyPayloadData Data { get; set; }
    }
}
