/*
 * Json.NET shape of a join-clan reply: JoinClanResponse reads "data", and JoinClanData exposes its
 * "clan" object as ClanData.
 */
namespace Source.Core.WebServices.Responses.Clan
{
    using Source.Core.WebServices.Data;
    using Newtonsoft.Json;

    public class JoinClanData
    {
        [JsonProperty("clan")]
        public ClanData Clan { get; set; }
    }

    public class JoinClanResponse : Response
    {
        [JsonProperty("data")]
        public JoinClanData Data { get; set; }
    }
}
