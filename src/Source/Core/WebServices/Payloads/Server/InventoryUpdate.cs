using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// One change of a user's inventory: the dotted path of the value in the user's data
    /// (e.g. "profile.gold", "weapons[12].amount") and its new value.
    /// </summary>
    public sealed class InventoryUpdate
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("amount")]
        public object Amount { get; set; }
    }
}
