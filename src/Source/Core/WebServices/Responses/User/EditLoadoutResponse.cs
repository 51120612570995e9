/*
 * Json.NET shape of a loadout-edit reply: EditLoadoutResponse reads "data" into LoadoutReponse,
 * which carries the loadout id plus its primary and secondary ids.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Newtonsoft.Json;

    public sealed class LoadoutReponse
    {
        [JsonProperty("loadout_id")]
        public int LoadoutID { get; set; }

        [JsonProperty("primary_id")]
        public int PrimaryID { get; set; }

        [JsonProperty("secondary_id")]
        public int SecondaryID { get; set; }
    }

    public sealed class EditLoadoutResponse : Response
    {
        [JsonProperty("data")]
        public LoadoutReponse Data { get; set; }
    }
}
