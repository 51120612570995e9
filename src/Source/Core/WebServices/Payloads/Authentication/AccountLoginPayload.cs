using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Source.Core.WebServices.Payloads;

namespace Source.Core.WebServices.Payloads.Authentication
{
    public sealed class AccountLoginPayload : Payload
    {
        public AccountLoginPayload()
        {
        }

        // Placed here to have Data Included in this Request
        [JsonProperty("data")]
        public AccountLoginPayloadData Data { get; set; }
    }
    /// <summary>
    /// Data For Login Information
    /// </summary>
    public sealed class AccountLoginPayloadData
    {
        public AccountLoginPayloadData()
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
    }
}
