/*
 * Request body for joining a game by room code, sent with an "auth" object beside the "data"
 * object.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.Game
{
    public sealed class GameRoom
    {
        [JsonProperty("room_code")]
        public string RoomCode { get; set; }

        /// <summary>
        /// A bool, so it is written as false unless the caller sets it.
        /// </summary>
        [JsonProperty("force_join")]
        public bool ForceJoin { get; set; }
    }

    public sealed class JoinGameRoomPayload : Payload
    {
        [JsonProperty("data")]
        public GameRoom Data { get; set; }
        
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
