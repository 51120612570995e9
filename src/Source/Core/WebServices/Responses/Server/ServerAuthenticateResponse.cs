using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Server
{
    /// <summary>
    /// The answer to a game server's authentication: its ID and token.
    /// </summary>
    public sealed class ServerAuthenticateResponse : Response
    {
        [JsonProperty("data")]
        public ServerAuthenticateData Data { get; set; }
    }

    public sealed class ServerAuthenticateData
    {
        [JsonProperty("server_id")]
        public int ServerID { get; set; }

        [JsonProperty("server_token")]
        public string ServerToken { get; set; }
    }
}
