using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Base of the game's data records: everything that is looked up by ID.
    /// </summary>
    [Serializable]
    public abstract class BaseData {
        /// <summary>
        /// The record's ID.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
    }
}
