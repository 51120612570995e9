/*
 * Reads the backend's answer to the game server's room creation: the usual success and error
 * fields from Response, plus a list of the rooms it registered under "data". Each ServerRoomInfo
 * repeats the settings sent in a ServerCreateRoomInfo together with the room's ID and code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Server
{
    /// <summary>
    /// The answer to a room creation by the game server: the rooms the backend registered.
    /// </summary>
    public sealed class ServerCreateRoomsResponse : Response
    {
        /// <summary>
        /// Stays null when the answer has no data key.
        /// </summary>
        [JsonProperty("data")]
        public List<ServerRoomInfo> Data { get; set; }
    }

    /// <summary>
    /// A room as the backend registered it.
    /// </summary>
    public sealed class ServerRoomInfo
    {
        [JsonProperty("room_id")]
        public int RoomID { get; set; }

        [JsonProperty("room_name")]
        public string RoomName { get; set; }

        [JsonProperty("room_code")]
        public string RoomCode { get; set; }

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
        /// These two flags are integers here, though the request sent them as bools;
        /// AllowSpectators stays a bool in both.
        /// </summary>
        [JsonProperty("is_private")]
        public int IsPrivate { get; set; }

        [JsonProperty("is_custom")]
        public int IsCustom { get; set; }

        [JsonProperty("allow_spectators")]
        public bool AllowSpectators { get; set; }
    }
}
