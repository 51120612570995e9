using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// A user the game server asks the backend to authenticate, with the room the user asks for.
    /// </summary>
    public sealed class ServerAuthenticateUserData
    {
        [JsonProperty("auth")]
        public ServerAuthenticateUserAuth Auth { get; set; }

        [JsonProperty("room_id")]
        public int RoomID { get; set; }

        [JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }

        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }
    }

    /// <summary>
    /// The credentials a user connected to the game server with.
    /// </summary>
    public sealed class ServerAuthenticateUserAuth
    {
        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("user_token")]
        public string UserToken { get; set; }
    }
}
