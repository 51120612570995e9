/*
 * Extends Response with "data" kept as a raw string for the caller to interpret.
 */
namespace Source.Core.WebServices.Responses.Game
{
    using Newtonsoft.Json;

    public sealed class SearchGameResponse : Response
    {
        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
