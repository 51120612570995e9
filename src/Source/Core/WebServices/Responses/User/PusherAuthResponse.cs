/*
 * Json.NET shape of an auth reply: PusherAuthResponse reads "data" into PusherAuthResponseData,
 * which carries an auth string together with the socket id, channel name and channel data, all as
 * strings.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Newtonsoft.Json;

    public sealed class PusherAuthResponseData
    {
        [JsonProperty("auth")]
        public string Auth { get; set; }

        [JsonProperty("socket_id")]
        public string SocketID { get; set; }

        [JsonProperty("channel_name")]
        public string ChannelName { get; set; }

        [JsonProperty("channel_data")]
        public string ChannelData { get; set; }
    }

    public sealed class PusherAuthResponse : Response
    {
        [JsonProperty("data")]
        public PusherAuthResponseData Data { get; set; }
    }
}
