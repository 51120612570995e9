using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A game mode of the catalog: the entity template that runs it (Asset), its limits and its maps.
    /// </summary>
    [Serializable]
    public sealed class GameMode : BaseData {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The name of the game mode entity in the entity manifest.
        /// </summary>
        [JsonProperty("asset")]
        public string Asset { get; set; }

        /// <summary>
        /// The score that ends a round; 0 for none.
        /// </summary>
        [JsonProperty("goal_limit")]
        public int GoalLimit { get; set; }

        /// <summary>
        /// The length of a round, in minutes.
        /// </summary>
        [JsonProperty("time_limit")]
        public int TimeLimit { get; set; }

        [JsonProperty("is_team_based")]
        public bool IsTeamBased { get; set; }

        /// <summary>
        /// The IDs of the maps the mode is played on, comma-separated.
        /// </summary>
        [JsonProperty("map_list")]
        public string MapList { get; set; }

        /// <summary>
        /// The IDs of MapList.
        /// </summary>
        [JsonIgnore]
        public int[] ParsedMapIDs {
            get {
                if (string.IsNullOrEmpty(MapList)) {
                    return new int[0];
                }

                string[] parts = MapList.Split(',');
                int[] ids = new int[parts.Length];
                for (int i = 0; i < parts.Length; i++) {
                    ids[i] = int.Parse(parts[i]);
                }

                return ids;
            }
        }
    }
}
