using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using System;

namespace SBM.WebServices.Data {
    /// <summary>
    /// A directive (a task given to players): what it counts, and its target amount and reward at
    /// each of its three difficulties.
    /// </summary>
    [Serializable]
    public sealed class DirectiveData {
        [JsonProperty("id")]
        public int ID { get; set; }

        /// <summary>
        /// The text shown; {0} is the target amount.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("archetype")]
        public DirectiveArchetype Archetype { get; set; }

        [JsonProperty("subtype")]
        public DirectiveSubtype Subtype { get; set; }

        /// <summary>
        /// The game mode, weapon type... (by Subtype) that counts; 0 for any.
        /// </summary>
        [JsonProperty("requirement_obj_id")]
        public int RequirementObjID { get; set; }

        [JsonProperty("amount_1")]
        public int Amount1 { get; set; }

        [JsonProperty("amount_2")]
        public int Amount2 { get; set; }

        [JsonProperty("amount_3")]
        public int Amount3 { get; set; }

        [JsonProperty("reward_1")]
        public int Reward1 { get; set; }

        [JsonProperty("reward_2")]
        public int Reward2 { get; set; }

        [JsonProperty("reward_3")]
        public int Reward3 { get; set; }
    }
}
