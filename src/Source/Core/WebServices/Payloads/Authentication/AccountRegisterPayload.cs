using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Source.Core.WebServices.Payloads;

namespace Source.Core.WebServices.Payloads.Authentication
{
    public sealed class AccountRegisterPayload : Payload
    {
        public AccountRegisterPayload()
        {
        }

        [JsonProperty("data")]
        public AccountRegisterPayloadData Data { get; set; }
    }
    // Data for Register Information 
    public sealed class AccountRegisterPayloadData
    {
        public AccountRegisterPayloadData()
        {
        }

        // For Steam, the Device ID is the Steam User ID 
        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        // Authentication Type
        // Converts from string Value to Enum
        [JsonProperty("device_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AuthenticationType DeviceType { get; set; }

        // The Account ID is the PlayFab ID that is specific to the platform
        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        // Determines if the user wants to receive promotions/news broadcasts
        [JsonProperty("register_newsletter")]
        public bool RegisterNewsletter { get; set; }
    }
}
