using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// A user's round as the game server reports it at the round's end: the playlist it was played in, and what the
    /// player's round stats tell the player (accuracy in percent).
    /// </summary>
    public sealed class ServerUserResultInfo
    {
        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("playlist_id")]
        public int PlaylistID { get; set; }

        [JsonProperty("won")]
        public bool Won { get; set; }

        [JsonProperty("tie")]
        public bool Tie { get; set; }

        [JsonProperty("kills")]
        public int Kills { get; set; }

        [JsonProperty("deaths")]
        public int Deaths { get; set; }

        [JsonProperty("assists")]
        public int Assists { get; set; }

        [JsonProperty("suicides")]
        public int Suicides { get; set; }

        [JsonProperty("medals")]
        public int Medals { get; set; }

        [JsonProperty("score")]
        public int Score { get; set; }

        [JsonProperty("accuracy")]
        public int Accuracy { get; set; }

        [JsonProperty("best_killstreak")]
        public int BestKillStreak { get; set; }

        [JsonProperty("has_bounty")]
        public bool HasBounty { get; set; }

        [JsonProperty("killed_bounty")]
        public bool KilledBounty { get; set; }
    }
}
