using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A category of medals (its ID is its index + 1).
    /// </summary>
    [Serializable]
    public sealed class MedalCategory : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
