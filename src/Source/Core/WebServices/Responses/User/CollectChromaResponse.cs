/*
 * Extends Response with InventoryUpdate entries read from a top-level "inventory" key rather than
 * from "data".
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Payloads.Server;
    using Newtonsoft.Json;

    public sealed class CollectChromaResponse : Response
    {
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
