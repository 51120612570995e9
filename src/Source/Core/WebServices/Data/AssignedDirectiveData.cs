using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a request update on directives, used in the user data class.
    /// </summary>
    [Serializable]
    public sealed class AssignedDirectiveData {
        /// <summary>
        /// Initializes a new Directive Data.
        /// </summary>
        public AssignedDirectiveData() { }

        /// <summary>
        /// The ID of the directive given to the user.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// The difficulty of the directive given to the user.
        /// </summary>
        [JsonProperty("difficulty")]
        public int Difficulty { get; set; }
        /// <summary>
        /// Whether the directive has been completed.
        /// </summary>
        [JsonProperty("completed")]
        public bool IsComplete { get; set; }
        /// <summary>
        /// Whether the reward for the directive has been collected.
        /// </summary>
        [JsonProperty("is_collected")]
        public bool IsCollected { get; set; }
        /// <summary>
        /// The directive's current progress.
        /// </summary>
        [JsonProperty("progress_amount")]
        public int ProgressAmount { get; set; }
        /// <summary>
        /// Whether the directive is still given to the user.
        /// </summary>
        [JsonProperty("is_active")]
        public bool IsActive { get; set; }
        /// <summary>
        /// The number of times that the directive has been completed.
        /// </summary>
        [JsonProperty("times_completed")]
        public int TimesCompleted { get; set; }
        /// <summary>
        /// The number of times that the directive has been skipped.
        /// </summary>
        [JsonProperty("times_skipped")]
        public int TimesSkipped { get; set; }
        /// <summary>
        /// The number of times that the specialist for the directive has been unlocked.
        /// </summary>
        [JsonProperty("times_unlocked")]
        public int TimesUnlocked { get; set; }
        /// <summary>
        /// The time when the next directive is to be given.
        /// </summary>
        [JsonProperty("next_directive")]
        public long NextDirectiveTime { get; set; }
    }
}
