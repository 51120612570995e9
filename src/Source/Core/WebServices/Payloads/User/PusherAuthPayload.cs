using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    public sealed class PusherAuthPayload : Payload
    { 
        [JsonProperty("data")]
        public PusherAuthData Data { get; set; }
        
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
        
    }
    
    /// <summary>
    /// The request for subscribing to a private channel must contain these
    /// parameters as POST body.
    /// </summary>
    public sealed class PusherAuthData
    {
        [JsonProperty("socket_id")]
        public string SocketID { get; set; }
        
        [JsonProperty("channel_name")]
        public string ChannelName { get; set; }
    }
}
