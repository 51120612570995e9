/*
 * Json.NET shape of a matchmaker entry: a name and region, the client address, separate IPv4 and
 * IPv6 address strings, and an integer port.
 */
namespace Source.Core.WebServices.Responses.Game
{
    using Newtonsoft.Json;

    public sealed class MatchmakerDetail
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("client_ip")]
        public string ClientIP { get; set; }

        [JsonProperty("ipv4")]
        public string IPV4 { get; set; }

        [JsonProperty("ipv6")]
        public string IPV6 { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }
    }
}
