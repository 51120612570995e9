using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a clan and its members.
    /// </summary>
    [Serializable]
    public sealed class ClanWithMembersData {
        /// <summary>
        /// Initializes a new Clan With Members Data.
        /// </summary>
        public ClanWithMembersData() { }

        /// <summary>
        /// The clan data.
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
