/*
 * Json.NET shape of a perk-edit reply: EditPerkResponse reads "data" into PerkData, which holds a
 * perk id and its variant number.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Newtonsoft.Json;

    public sealed class PerkData
    {
        [JsonProperty("perk_variant")] 
        public int PerkVariant { get; set; }

        [JsonProperty("perk_id")] 
        public int PerkID { get; set; }
    }

    public sealed class EditPerkResponse : Response
    {
        [JsonProperty("data")]
        public PerkData Data { get; set; }
    }
}
