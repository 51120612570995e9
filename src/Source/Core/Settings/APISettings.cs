using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.Settings
{
    /// <summary>
    /// Where the web backend is and how this build authenticates with it. The addresses come from the
    /// build's settings; the code names none.
    /// </summary>
    [Serializable]
    public sealed class APISettings
    {
        /// <summary>
        /// Needed by the serializers, which build the object empty and then set each property by
        /// name.
        /// </summary>
        public APISettings()
        {
        }

        public APISettings(string apiURL, string storeURL, string cdnURL, string serverURL, string serverKey,
            int gameVersion, AuthenticationType authenticationType)
        {
            APIURL = apiURL;
            StoreURL = storeURL;
            CDNURL = cdnURL;
            ServerURL = serverURL;
            ServerKey = serverKey;
            GameVersion = gameVersion;
            AuthenticationType = authenticationType;
        }

        /// <summary>
        /// The base URL of the clients' requests.
        /// </summary>
        public string APIURL { get; set; }

        /// <summary>
        /// The base URL of the purchase requests.
        /// </summary>
        public string StoreURL { get; set; }

        /// <summary>
        /// The CDN location used until the backend names one.
        /// </summary>
        public string CDNURL { get; set; }

        /// <summary>
        /// The base URL of the game servers' requests.
        /// </summary>
        public string ServerURL { get; set; }

        /// <summary>
        /// The key a game server authenticates with.
        /// </summary>
        public string ServerKey { get; set; }

        /// <summary>
        /// Sent as the game version of every account access request (see
        /// ClientAPIService.Authenticate).
        /// </summary>
        public int GameVersion { get; set; }

        /// <summary>
        /// Written and read as the enum member's name rather than its number, so a settings file
        /// names the authentication type in words.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AuthenticationType AuthenticationType { get; set; }
    }
}
