/*
 * Payload of a create-clan reply: the clan, with members, read from the "clan" key.
 */
namespace Source.Core.WebServices.Responses.Clan
{
    using Newtonsoft.Json;
    using Source.Core.WebServices.Data;

    public class CreateClanData
    {
        [JsonProperty("clan")]
        public ClanWithMembersData ClanData { get; set; }
    }
}
