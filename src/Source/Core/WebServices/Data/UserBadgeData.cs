using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a user's badge.
    /// </summary>
    [Serializable]
    public sealed class UserBadgeData {
        /// <summary>
        /// Initializes a new User Badge.
        /// </summary>
        public UserBadgeData() { }

        /// <summary>
        /// The badge's ID.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// Whether the badge has been owned.
        /// </summary>
        [JsonProperty("is_owned")]
        public bool IsOwned { get; set; }
    }
}
