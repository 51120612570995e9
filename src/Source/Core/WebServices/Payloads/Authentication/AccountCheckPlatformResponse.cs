using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices.Payloads.Authentication
{
    public sealed class AccountCheckPlatformResponse : Response
    {
        // Response Body for CheckPlatform
        [JsonProperty("data")]
        public AccountCheckPlatformResponseData Data { get; set; }
    }

    // Response Body for Check Platform Data Object
    public sealed class AccountCheckPlatformResponseData
    {
        // Account Status - New, Logged_in, or Switched
        // Converts from String Value to Type Enum
        [JsonProperty("account_status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountStatus AccountStatus { get; set; }

        // Requires MidatorID
        // True if Logged_in with temp user
        [JsonProperty("requires_midator_id")]
        public bool RequiresMidatorID { get; set; }

        // User MidatorID
        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        // User ID from API database (in the User Table) 
        [JsonProperty("user_id")]
        public int UserID { get; set; }

        // Level ID for the user
        // This is not going to be used, and will be set to 1
        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        // Midator Alias 
        // If Current Account Status is Logged In, Send Back the Midator Alias
        [JsonProperty("alias")]
        public string Alias { get; set; }
    }
}
