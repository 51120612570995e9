using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Source.Core.WebServices.Payloads;


namespace Source.Core.WebServices.Payloads.Authentication
{
    public sealed class AccountSwitchPayload : Payload
    {
        public AccountSwitchPayload()
        {
        }

        // Placed Here to Include Data into Request
        [JsonProperty("data")]
        public AccountSwitchPayloadData Data { get; set; }
    }
    // Data in the Request to Switch Accounts
    public sealed class AccountSwitchPayloadData
    {
        public AccountSwitchPayloadData()
        {
        }

        // SteamID
        // Represents the unique steam identifier for user
        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        // Authentication Type
        // Converts from string Value to Enum
        [JsonProperty("device_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AuthenticationType DeviceType { get; set; }

        // AccountID
        // Represents the unique Midator / PlayFab identifier for users
        [JsonProperty("platform_id")]
        public string PlatformID { get; set; }

        // Type Of Platform
        //Represents the platform type
        [JsonProperty("platform_type")]
        public string PlatformType { get; set; }
    }
}
