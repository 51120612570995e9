using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads
{
    /// <summary>
    /// The body of the connect request.
    /// </summary>
    public sealed class ConnectPayload : Payload
    {
        [JsonProperty("game_version")]
        public int GameVersion { get; set; }
    }
}
