/*
 * Json.NET shape of a game server entry: its name, addresses and port, the playlist, game mode and
 * map ids, the room it hosts and the client address.
 */
namespace Source.Core.WebServices.Responses.Game
{
    using Newtonsoft.Json;

    public sealed class ServerDetail
    {
        [JsonProperty("server_name")]
        public string ServerName { get; set; }

        /// <summary>
        /// The "server_ip" key fills ServerIPV4, while the IPv6 address comes from "server_ipv6".
        /// </summary>
        [JsonProperty("server_ip")]
        public string ServerIPV4 { get; set; }

        [JsonProperty("server_ipv6")]
        public string ServerIPV6 { get; set; }

        [JsonProperty("server_port")]
        public int ServerPort { get; set; }

        [JsonProperty("playlist_id")]
        public int PlaylistID { get; set; }

        [JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }

        [JsonProperty("map_id")]
        public int MapID { get; set; }

        /// <summary>
        /// Declared as short, so room ids must lie within -32768 to 32767.
        /// </summary>
        [JsonProperty("room_id")]
        public short RoomID { get; set; }

        [JsonProperty("room_name")]
        public string RoomName { get; set; }

        [JsonProperty("client_ip")]
        public string ClientIP { get; set; }
    }
}
