using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// An amount of one currency.
    /// </summary>
    [Serializable]
    public sealed class CurrencyData {
        [JsonProperty("type")]
        public CurrencyType Type { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
