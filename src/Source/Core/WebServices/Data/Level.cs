using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A player rank: the XP it takes to reach it and its icon.
    /// </summary>
    [Serializable]
    public sealed class Level : BaseData {
        [JsonProperty("xp_required")]
        public int XPRequireed { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }
    }
}
