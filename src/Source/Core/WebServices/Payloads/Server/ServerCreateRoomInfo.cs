/*
 * Describes one room for the game server's room-creation request; Newtonsoft writes each property
 * under its snake_case key, and the backend answers each registered room as a ServerRoomInfo with
 * the same settings plus an ID and code.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// A room the game server asks the backend to register.
    /// </summary>
    public sealed class ServerCreateRoomInfo
    {
        [JsonProperty("room_name")]
        public string RoomName { get; set; }

        [JsonProperty("server_id")]
        public int ServerID { get; set; }

        [JsonProperty("playlist_id")]
        public int PlaylistID { get; set; }

        [JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }

        [JsonProperty("map_id")]
        public int MapID { get; set; }

        [JsonProperty("host_id")]
        public int HostID { get; set; }

        [JsonProperty("min_players")]
        public int MinPlayers { get; set; }

        [JsonProperty("max_players")]
        public int MaxPlayers { get; set; }

        [JsonProperty("max_spectators")]
        public int MaxSpectators { get; set; }

        /// <summary>
        /// These flags are written as JSON true or false, while ServerRoomInfo reads is_private and
        /// is_custom back as integers.
        /// </summary>
        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }

        [JsonProperty("is_custom")]
        public bool IsCustom { get; set; }

        [JsonProperty("allow_spectators")]
        public bool AllowSpectators { get; set; }
    }
}
