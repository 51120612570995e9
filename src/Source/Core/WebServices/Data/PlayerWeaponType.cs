using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents the progression data of a user's current weapon.
    /// </summary>
    [Serializable]
    public sealed class PlayerWeaponType : BaseData {
        /// <summary>
        /// Initializes a new Player Weapon Type.
        /// </summary>
        public PlayerWeaponType() {
            LevelID = 1;
        }

        /// <summary>
        /// The number of blue prints collected that are automatically expanded.
        /// </summary>
        [JsonProperty("blueprints_collected")]
        public int BluePrintsCollected { get; set; }
        /// <summary>
        /// Whether the weapon is owned.
        /// </summary>
        [JsonProperty("is_owned")]
        public bool IsOwned { get; set; }
        /// <summary>
        /// The weapon's level.
        /// </summary>
        [JsonProperty("level_id")]
        public int LevelID { get; set; }
        /// <summary>
        /// The weapon that's currently being worked upon.
        /// </summary>
        [JsonProperty("weapon_selected")]
        public int WeaponSelected { get; set; }
        /// <summary>
        /// The weapon's progression XP.
        /// </summary>
        [JsonProperty("xp")]
        public int XP { get; set; }
    }
}
