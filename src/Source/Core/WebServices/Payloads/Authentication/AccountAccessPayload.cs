using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Payloads.Authentication {
    /// <summary>
    /// Represents the data set from the server when a user has been authenticated to the master server.
    /// </summary>
    [Serializable]
    public sealed class AccountAccessPayload : Payload {
        /// <summary>
        /// The authentication data.
        /// </summary>
        private ClientAuthenticationPayload _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountAccessPayload"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public AccountAccessPayload(ClientAuthenticationPayload data) {
            _data = data;
        }

        /// <summary>
        /// The payload's data.
        /// </summary>
        [JsonProperty("data")]
        public ClientAuthenticationPayload Data {
            get { return _data; }
        }
    }
}
