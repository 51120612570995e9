/*
 * Json.NET shapes for a season leaderboard reply. CurrentSeasonResponse reads "data" into
 * LeaderboardData, which holds a valor figure, the season's SeasonData and arrays of UserProfile
 * and ClanProfile entries. SeasonData reuses UserProfile for its previous winners. Nothing here
 * sorts or checks the entries, so rank and valor stay as the server sends them.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Newtonsoft.Json;

    public sealed class LeaderboardData
    {
        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("season")]
        public SeasonData SeasonData { get; set; }

        [JsonProperty("users")]
        public UserProfile[] Users { get; set; }

        [JsonProperty("clans")]
        public ClanProfile[] Clans { get; set; }
    }

    public sealed class SeasonData
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("snippet")]
        public string Snippet { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        /// <summary>
        /// Start and end are raw long values from the JSON, and nothing here converts them to
        /// dates.
        /// </summary>
        [JsonProperty("start_date")]
        public long StartDate { get; set; }

        [JsonProperty("end_date")]
        public long EndDate { get; set; }

        [JsonProperty("min_valor")]
        public int MinValor { get; set; }

        /// <summary>
        /// BadgeID is a string here but an int in UserProfile, so code that moves a badge id
        /// between the two must convert it.
        /// </summary>
        [JsonProperty("badge_id")]
        public string BadgeID { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET keeps whatever token arrives, whether an object, an array
        /// or a primitive, without mapping it to a class.
        /// </summary>
        [JsonProperty("paragon")]
        public object Paragon { get; set; }

        [JsonProperty("previous_winners")]
        public UserProfile[] PreviousWinners { get; set; }
    }

    public sealed class UserProfile
    {
        /// <summary>
        /// Leaderboard position as sent by the server; the property keeps the lowercase name rank.
        /// </summary>
        [JsonProperty("rank")]
        public int rank { get; set; }

        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("clan_id")]
        public int ClanID { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        [JsonProperty("badge_id")]
        public int BadgeID { get; set; }

        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        [JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }

        [JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }

        [JsonProperty("tag_color2")]
        public int TagColor2 { get; set; }
    }

    public sealed class ClanProfile
    {
        [JsonProperty("rank")]
        public int rank { get; set; }

        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("clan_id")]
        public int ClanID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Member count as reported by the server, not derived from any array here.
        /// </summary>
        [JsonProperty("member_amount")]
        public int MemberAmount { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        [JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }

        [JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }

        [JsonProperty("tag_color2")]
        public int TagColor2 { get; set; }
    }

    public sealed class CurrentSeasonResponse : Response
    {
        [JsonProperty("data")]
        public LeaderboardData Data { get; set; }
    }
}
