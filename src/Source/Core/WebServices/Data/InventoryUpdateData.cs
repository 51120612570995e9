using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a request for the user's inventory data.
    /// </summary>
    [Serializable]
    public sealed class InventoryUpdateData {
        /// <summary>
        /// Initializes a new Inventory Update Data.
        /// </summary>
        public InventoryUpdateData() { }

        /// <summary>
        /// The inventory updates that should take place.
        /// </summary>
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
