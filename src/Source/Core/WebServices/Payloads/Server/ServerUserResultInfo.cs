using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// A user's round as the game server reports it at the round's end: the playlist it was played in, what the
    /// player's round stats tell the player (accuracy in percent), the seconds played, each active directive's progress
    /// in the round (id and progress_amount), and the round's medals by medal (id, amount) and kills by weapon (id, weapon_kills).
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

        [JsonProperty("time_played")]
        public int TimePlayed { get; set; }

        [JsonProperty("directives")]
        public AssignedDirectiveData[] Directives { get; set; }

        [JsonProperty("medal_amounts")]
        public UserMedalData[] MedalAmounts { get; set; }

        [JsonProperty("weapon_kills")]
        public PlayerWeaponData[] WeaponKills { get; set; }
    }
}
