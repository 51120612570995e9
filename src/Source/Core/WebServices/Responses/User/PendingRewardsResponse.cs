/*
 * Json.NET shapes for a pending-rewards reply. PendingRewardsResponse reads "data" into a
 * PendingRewardCollection of reward entries plus InventoryUpdate entries. Each PendingRewardData
 * keeps its payload as a JSON string, and ParsePayload turns that string on demand into a
 * PendingRewardPayload holding season details and Reward items.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Payloads.Server;
    using Newtonsoft.Json;

    public class PendingRewardCollection
    {
        [JsonProperty("rewards")]
        public PendingRewardData[] Items { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }

    public class PendingRewardData
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }

        /// <summary>
        /// Deserializes Payload anew on each call and caches nothing, so callers that read it more
        /// than once should keep the result. Malformed JSON makes Json.NET throw.
        /// </summary>
        public PendingRewardPayload ParsePayload()
        {
            return JsonConvert.DeserializeObject<PendingRewardPayload>(Payload);
        }
    }

    public class PendingRewardPayload
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("season_id")]
        public int SeasonID { get; set; }

        [JsonProperty("season_name")]
        public string SeasonName { get; set; }

        [JsonProperty("valor")]
        public int Valor { get; set; }

        /// <summary>
        /// The "valor_ranked" value arrives as a string, not a number.
        /// </summary>
        [JsonProperty("valor_ranked")]
        public string Ranking { get; set; }

        [JsonProperty("rewards")]
        public Reward[] Rewards { get; set; }
    }

    public class Reward
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }
    }

    public class PendingRewardsResponse : Response
    {
        [JsonProperty("data")]
        public PendingRewardCollection Data { get; set; }
    }
}
