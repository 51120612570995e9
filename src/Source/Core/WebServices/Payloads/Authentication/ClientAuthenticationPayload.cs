using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Source.Core.WebServices.Payloads.Authentication {
    /// <summary>
    /// Represents the data a client sends to authenticate with the master server.
    /// </summary>
    [Serializable]
    public sealed class ClientAuthenticationPayload {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientAuthenticationPayload"/> class.
        /// </summary>
        public ClientAuthenticationPayload() {

        }

        [JsonProperty("game_version")]
        public int GameVersion { get; set; }

        [JsonProperty("device_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AuthenticationType DeviceType { get; set; }

        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        [JsonProperty("midator_id")]
        public string MidatorID { get; set; }

        [JsonProperty("midator_token")]
        public string MidatorToken { get; set; }
    }
}
