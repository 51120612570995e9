using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    // Body in the Request to Join a Game By Region
    public sealed class GameRegion
    {
        [JsonProperty("playlist_id")]
        public int PlaylistID { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }
    }

    // Payload Object to Request a Region 
    public sealed class JoinGameRegionPayload : Payload
    {
        // Body in the Request for a Region
        [JsonProperty("data")]
        public GameRegion Data { get; set; }
        
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
