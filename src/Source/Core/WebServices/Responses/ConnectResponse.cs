using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses
{
    /// <summary>
    /// The answer to the connect request.
    /// </summary>
    public sealed class ConnectResponse : Response
    {
        [JsonProperty("data")]
        public ConnectData Data { get; set; }
    }

    public sealed class ConnectData
    {
        [JsonProperty("cdn_location")]
        public string CDNLocation { get; set; }
    }
}
