/*
 * Extends Response with the "data" string exposed as ConnectToken.
 */
namespace Source.Core.WebServices.Responses.Game
{
    using Newtonsoft.Json;

    public sealed class JoinGameResponse : Response
    {
        [JsonProperty("data")]
        public string ConnectToken { get; set; }
    }
}
