using System;
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Clan
{

    public class SearchClanData
    {
        // Search is done based on the Clan Name
        [JsonProperty("name")]
        public String ClanName { get; set; }
    }

    public sealed class SearchClanPayload : Payload
    {
        // Authentication is Required to be Added to All Payloads
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        // Data is required to be Added to All Payloads
        [JsonProperty("data")]
        public SearchClanData Data { get; set; }
    }

}
