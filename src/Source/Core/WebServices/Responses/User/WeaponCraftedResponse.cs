/*
 * Extends Response with "data" read as InventoryUpdateData.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Source.Core.WebServices.Data;
    using Source.Core.WebServices.Responses;
    using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

    [System.Serializable]
    public sealed class WeaponCraftedResponse : Response
    {
        [JsonProperty("data")]
        public InventoryUpdateData Data { get; set; }
    }
}
