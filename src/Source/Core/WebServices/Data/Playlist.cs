/*
 * A playlist catalog entry read from JSON. It links a room configuration by ID and lists its game
 * modes as raw text, with player and spectator limits.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A playlist: the game modes (comma-separated IDs) rooms of it play, and their size.
    /// </summary>
    [Serializable]
    public sealed class Playlist : BaseData {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The ID of the RoomConfig that rooms of this playlist use.
        /// </summary>
        [JsonProperty("config_id")]
        public int ConfigID { get; set; }

        /// <summary>
        /// Kept as raw comma-separated text; unlike GameMode's map list, no parsed form is offered
        /// here.
        /// </summary>
        [JsonProperty("game_mode_list")]
        public string GameModeList { get; set; }

        [JsonProperty("min_players")]
        public int MinPlayers { get; set; }

        /// <summary>
        /// Stored independently of MinPlayers; nothing here checks their order.
        /// </summary>
        [JsonProperty("max_players")]
        public int MaxPlayers { get; set; }

        [JsonProperty("max_spectators")]
        public int MaxSpectators { get; set; }

        [JsonProperty("is_ranked")]
        public bool IsRanked { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }
    }
}
