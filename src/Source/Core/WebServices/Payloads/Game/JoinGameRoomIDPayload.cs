using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    public sealed class GameRoomID
    {
        [JsonProperty("room_id")]
        public int RoomID { get; set; }
    }

    public sealed class JoinGameRoomIDPayload : Payload
    {
        // Body for the Request to Join a Game By Room Code
        [JsonProperty("data")]
        public GameRoomID Data { get; set; }
        
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
