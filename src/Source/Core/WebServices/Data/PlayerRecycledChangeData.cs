using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating to a weapon recycled.
    /// </summary>
    public class PlayerRecycledChangeData {
        /// <summary>
        /// Initializes a new Player Recycled Change Data.
        /// </summary>
        public PlayerRecycledChangeData() { }

        /// <summary>
        /// The inventory updates that should take place.
        /// </summary>
        [JsonProperty("inventory")]
        public InventoryUpdate[] InventoryUpdates { get; set; }
    }
}
