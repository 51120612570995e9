/*
 * Extends Response with "data" read as a plain string, not an object.
 */
namespace Source.Core.WebServices.Responses.Game
{
    using Newtonsoft.Json;

    public sealed class CreateGameResponse : Response
    {
        [JsonProperty("data")]
        public string ResponseData { get; set; }
    }
}
