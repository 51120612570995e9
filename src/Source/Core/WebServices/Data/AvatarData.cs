using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating an avatar.
    /// </summary>
    [Serializable]
    public sealed class AvatarData {
        /// <summary>
        /// Initializes a new Avatar Data.
        /// </summary>
        public AvatarData() { }

        /// <summary>
        /// The avatar's ID.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// Whether the user owns the avatar.
        /// </summary>
        [JsonProperty("is_owned")]
        public bool IsOwned { get; set; }
    }
}
