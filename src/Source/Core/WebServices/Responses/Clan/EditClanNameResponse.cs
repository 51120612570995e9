/*
 * Json.NET shape of a clan-rename reply, carrying only a top-level "inventory" array of
 * InventoryUpdate entries beyond Response.
 */
namespace Source.Core.WebServices.Responses.Clan
{
    using Source.Core.WebServices.Payloads.Server;
    using Newtonsoft.Json;

    public class EditClanNameResponse : Response
    {
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
