using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a player's weapon.
    /// </summary>
    [Serializable]
    public sealed class PlayerWeaponData {
        /// <summary>
        /// Initializes a new Player Weapon Data.
        /// </summary>
        public PlayerWeaponData() { }

        /// <summary>
        /// The weapon's ID.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// The number of kills with the weapon.
        /// </summary>
        [JsonProperty("weapon_kills")]
        public int WeaponKills { get; set; }
        /// <summary>
        /// The amount of weapons owned.
        /// </summary>
        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
