using Newtonsoft.Json;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating to a removed friend.
    /// </summary>
    public sealed class FriendRemovedData {
        /// <summary>
        /// Initializes a new Friend Removed Data.
        /// </summary>
        public FriendRemovedData() { }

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
        /// The user's ID who set the notification.
        /// </summary>
        [JsonProperty("user_id")]
        public int UserID { get; set; }
    }
}
