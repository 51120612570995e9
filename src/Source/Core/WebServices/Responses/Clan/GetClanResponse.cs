/*
 * Json.NET shape of a clan lookup: GetClanDataResponse reads "data", whose GetClanData holds the
 * clan as ClanData and, under a separate "members" key, an array of ProfileData.
 */
namespace Source.Core.WebServices.Responses.Clan
{
    using Source.Core.WebServices.Data;
    using Newtonsoft.Json;

    public class GetClanData
    {
        [JsonProperty("clan")]
        public ClanData Clan { get; set; }

        [JsonProperty("members")]
        public ProfileData[] Members { get; set; }
    }

    public class GetClanDataResponse : Response
    {
        [JsonProperty("data")]
        public GetClanData Data { get; set; }
    }
}
