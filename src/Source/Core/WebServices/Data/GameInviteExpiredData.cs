using Newtonsoft.Json;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating to game invites that have expired.
    /// </summary>
    public sealed class GameInviteExpiredData {
        /// <summary>
        /// Initializes a new Game Invite Expired Data.
        /// </summary>
        public GameInviteExpiredData() { }

        /// <summary>
        /// The notification's ID.
        /// </summary>
        [JsonProperty("id")]
        public string ID { get; set; }
        /// <summary>
        /// The notification's type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// When the notification was created.
        /// </summary>
        [JsonProperty("created")]
        public long Created { get; set; }
        /// <summary>
        /// When the notification will expire.
        /// </summary>
        [JsonProperty("expires")]
        public long Expires { get; set; }
        /// <summary>
        /// The room's ID.
        /// </summary>
        [JsonProperty("room_id")]
        public int RoomID { get; set; }
    }
}
