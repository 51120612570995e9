/*
 * Extends Response with "data" read directly as an array of InventoryUpdate entries, with no
 * wrapping object.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Payloads.Server;
    using Newtonsoft.Json;

    public class CollectChallengeResponse : Response
    {
        [JsonProperty("data")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
