/*
 * A map catalog entry; Json.NET fills each property from the snake_case key named in its
 * attribute.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A map (arena) of the catalog.
    /// </summary>
    [Serializable]
    public sealed class Map : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }
    }
}
