using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A category of challenges (its ID is its index + 1).
    /// </summary>
    [Serializable]
    public sealed class ChallengeCategory : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
