using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class CollectBountyData
    {
        // Required Table
        // Represents the table identifier of the bounty
        [JsonProperty("slot_id")]
        public int SlotID { get; set; }
        
        [JsonProperty("payment")]
        public CollectBountyPaymentData Payment { get; set; }
    }
    
    public sealed class CollectBountyPaymentData
    {
        // Represents the method you want to pay with. gem or gold.
        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    public sealed class CollectBountyWithCurrencyPayload : Payload
    {
        [JsonProperty("data")]
        public CollectBountyData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
