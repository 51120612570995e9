using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a user's challenge progress.
    /// </summary>
    [Serializable]
    public sealed class UserChallengeData {
        /// <summary>
        /// Initializes a new User Challenge Data.
        /// </summary>
        public UserChallengeData() { }

        /// <summary>
        /// The challenge's ID.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// The challenge's progress.
        /// </summary>
        [JsonProperty("progress_amount")]
        public int ProgressAmount { get; set; }
        /// <summary>
        /// The challenge's current level.
        /// </summary>
        [JsonProperty("current_level")]
        public int CurrentLevel { get; set; }
        /// <summary>
        /// The challenge's last level collected.
        /// </summary>
        [JsonProperty("last_level_collected")]
        public int LastLevelCollected { get; set; }
    }
}
