/*
 * Json.NET shape of a clan search reply: SearchClanResponse reads "data", and SearchClanData lists
 * the clans from the "clans" array.
 */
namespace Source.Core.WebServices.Responses.Clan
{
    using Source.Core.WebServices.Data;
    using Newtonsoft.Json;

    public class SearchClanData
    {
        [JsonProperty("clans")]
        public ClanData[] Clans { get; set; }
    }

    public class SearchClanResponse : Response
    {
        [JsonProperty("data")]
        public SearchClanData Data { get; set; }
    }
}
