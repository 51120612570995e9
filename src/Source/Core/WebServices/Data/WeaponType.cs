using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A weapon family (primary or secondary): its level goals and the stats shown in the armory.
    /// </summary>
    [Serializable]
    public sealed class WeaponType : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("is_primary")]
        public bool IsPrimary { get; set; }

        /// <summary>
        /// How the weapon is held: 0 and 1 are shot from the shoulder, 2 is thrown.
        /// </summary>
        [JsonProperty("stance_id")]
        public int StanceID { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        [JsonProperty("blueprints_needed")]
        public int BlueprintsNeeded { get; set; }

        /// <summary>
        /// The XP goal of each level, by level.
        /// </summary>
        [JsonProperty("weapon_goals")]
        public Dictionary<int, WeaponGoal> WeaponGoals { get; set; }

        [JsonProperty("stat_damage")]
        public float StatDamage { get; set; }

        [JsonProperty("stat_fire_rate")]
        public float StatFireRate { get; set; }

        [JsonProperty("stat_range")]
        public float StatRange { get; set; }

        [JsonProperty("stat_accuracy")]
        public float StatAccuracy { get; set; }

        [JsonProperty("stat_mobility")]
        public float StatMobility { get; set; }
    }
}
