using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Source.Core.WebServices.Payloads.Authentication
{
    public sealed class AccountVerifyPayload : Payload
    {
        public AccountVerifyPayload()
        {
        }

        // Placed here to have Data Injected into Request
        [JsonProperty("data")]
        public AccountVerifyPayloadData Data { get; set; }
    }
    // Data for the Verification Request
    public sealed class AccountVerifyPayloadData
    {
        public AccountVerifyPayloadData()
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
        // This will be the same as the device ID for steam 
        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        // The Verification Code that's required for Codes greater than 1
        [JsonProperty("midator_code")]
        public string MidatorCode { get; set; }

        // Determines if the user wants to be remembered on the device
        [JsonProperty("remember_me")]
        public bool RememberMe { get; set; }
    }
}
