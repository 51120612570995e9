/*
 * Json.NET shape of a clan-edit reply: EditClanResponse reads "data", and EditClanData unwraps its
 * "clan" object into ClanWithMembersData.
 */
namespace Source.Core.WebServices.Responses.Clan
{
    using Source.Core.WebServices.Data;
    using Newtonsoft.Json;

    public class EditClanData
    {
        [JsonProperty("clan")]
        public ClanWithMembersData ClanData { get; set; }
    }

    public class EditClanResponse : Response
    {
        [JsonProperty("data")]
        public EditClanData Data { get; set; }
    }
}
