/*
 * Extends Response with "data" read as an InventoryUpdate array, exposed through the
 * singular-named InventoryUpdate property.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Payloads.Server;
    using Newtonsoft.Json;

    public sealed class DirectiveResponse : Response
    {
        [JsonProperty("data")]
        public InventoryUpdate[] InventoryUpdate { get; set; }
    }
}
