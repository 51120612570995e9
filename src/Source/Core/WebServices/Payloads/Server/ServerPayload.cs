using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// The body of a game server's request: the server's credentials and the request's data.
    /// </summary>
    public sealed class ServerPayload<T> : Payload
    {
        [JsonProperty("auth", NullValueHandling = NullValueHandling.Ignore)]
        public ServerAuth Auth { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }
    }

    /// <summary>
    /// The credentials the backend gave a game server when it authenticated.
    /// </summary>
    public sealed class ServerAuth
    {
        [JsonProperty("server_id")]
        public int ServerID { get; set; }

        [JsonProperty("server_token")]
        public string ServerToken { get; set; }
    }

    /// <summary>
    /// What a game server authenticates with.
    /// </summary>
    public sealed class ServerAuthenticateInfo
    {
        [JsonProperty("game_version")]
        public int GameVersion { get; set; }

        [JsonProperty("server_key")]
        public string ServerKey { get; set; }
    }

    /// <summary>
    /// The state of a room the game server reports.
    /// </summary>
    public sealed class ServerUpdateRoomInfo
    {
        [JsonProperty("room_id")]
        public int RoomID { get; set; }

        [JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }

        [JsonProperty("map_id")]
        public int MapID { get; set; }

        [JsonProperty("human_count")]
        public int HumanCount { get; set; }

        [JsonProperty("spectator_count")]
        public int SpectatorCount { get; set; }

        [JsonProperty("bot_count")]
        public int BotCount { get; set; }

        [JsonProperty("state")]
        public int State { get; set; }
    }
}
