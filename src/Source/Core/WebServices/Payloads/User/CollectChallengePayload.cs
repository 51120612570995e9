using System;
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    [Serializable]
    public class CollectChallengeData
    {
        // Required Table
        // Represents the table identifier of the challenge
        [JsonProperty("challenge_id")]
        public int ID { get; set; }
    }

    public class CollectChallengePayload : Payload
    {
        [JsonProperty("data")]
        public CollectChallengeData Data { get; set; }

        // Authentication Payload Required for Authenitcation
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
