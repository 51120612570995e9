using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents data relating to an inbox mail.
    /// </summary>
    [Serializable]
    public sealed class InboxData {
        /// <summary>
        /// Initializes a new Inbox Data.
        /// </summary>
        public InboxData() {

        }

        /// <summary>
        /// The mail's ID.
        /// </summary>
        [JsonProperty("id")]
        public string ID { get; set; }
        /// <summary>
        /// The mail's type.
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
        /// The user's profile data.
        /// </summary>
        [JsonProperty("user")]
        public ProfileData Profile { get; set; }
        /// <summary>
        /// The user's current presence.
        /// </summary>
        [JsonProperty("presence")]
        public UserPresenceData Presence { get; set; }
        /// <summary>
        /// The clan's data.
        /// </summary>
        [JsonProperty("clan")]
        public ClanData Clan { get; set; }
        /// <summary>
        /// The clan's members.
        /// </summary>
        [JsonProperty("members")]
        public ProfileData[] Members { get; set; }
    }
}
