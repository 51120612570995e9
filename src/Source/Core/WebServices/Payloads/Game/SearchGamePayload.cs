/*
 * Request body for searching games; its "data" object holds only a region, next to "auth".
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    public sealed class SearchGamePayload : Payload
    {
        [JsonProperty("data")]
        public DataPayload Data { get; set; }
        
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
        
        public sealed class DataPayload
        {
            /// <summary>
            /// A plain string rather than the Region enum, so a code such as the result of
            /// RegionExtensions.GetCode is passed as text.
            /// </summary>
            [JsonProperty("region")]
            public string Region { get; set; }
        }
    }
}
