using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// The XP a weapon type needs to reach one level.
    /// </summary>
    [Serializable]
    public sealed class WeaponGoal {
        [JsonProperty("xp_required")]
        public int XPRequired { get; set; }
    }
}
