using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A flight suit (avatar) of the catalog.
    /// </summary>
    [Serializable]
    public sealed class Avatar : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
