/*
 * Json.NET shape of a create-clan reply: "data" holds the clan, and a sibling top-level
 * "inventory" array lists InventoryUpdate entries.
 */
namespace Source.Core.WebServices.Responses.Clan
{
    using Source.Core.WebServices.Payloads.Server;
    using Newtonsoft.Json;

    public class CreateClanResponse : Response
    {
        [JsonProperty("data")]
        public CreateClanData Data { get; set; }

        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
