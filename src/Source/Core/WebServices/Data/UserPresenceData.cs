using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a user's presence.
    /// </summary>
    [Serializable]
    public sealed class UserPresenceData {
        /// <summary>
        /// The user's ID.
        /// </summary>
        [JsonProperty("user_id")]
        public int UserID { get; set; }
        /// <summary>
        /// The game mode ID.
        /// </summary>
        [JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }
        /// <summary>
        /// The room ID.
        /// </summary>
        [JsonProperty("room_id")]
        public int RoomID { get; set; }
        /// <summary>
        /// Whether the game is custom or not.
        /// </summary>
        [JsonProperty("is_custom")]
        public bool IsCustom { get; set; }
        /// <summary>
        /// Whether the game is private or not.
        /// </summary>
        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }
    }

    /// <summary>
    /// Represents an update that the user's presence needs.
    /// </summary>
    public sealed class UserPresenceUpdate {
        /// <summary>
        /// The presence data that should be added.
        /// </summary>
        [JsonProperty("presence")]
        public UserPresenceData Presence;
    }
}
