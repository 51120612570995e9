/*
 * Serializable build configuration grouped under BuildSettings: real-time server overrides, log
 * settings, API settings, feature toggles, analytics keys and one extra API key string. The three
 * BuildSettings constructors fill defaults differently. The parameterless one supplies an empty
 * API configuration, the invalid-flag one full logging, and the full one takes every part as
 * given.
 */
using System;
using Source.Core.WebServices.Payloads.Authentication;
using Newtonsoft.Json;
using SBM.Logging;

namespace Source.Core.Settings
{
    [Serializable]
    public class RealTimeServerSettings
    {
        private string _serverIPv4;
        private string _serverIPv6;
        private int _serverPort;
        private bool _overrideServer;

        public RealTimeServerSettings() : this(string.Empty, string.Empty, -1, false)
        {
        }

        /// <summary>
        /// Without overrideServer the given addresses and port are discarded: (ip4, ip6, 7777,
        /// false) stores empty strings and port 0, and the default constructor's -1 also becomes 0.
        /// The property setters bypass this rule.
        /// </summary>
        public RealTimeServerSettings(string ipv4, string ipv6, int port, bool overrideServer)
        {
            _overrideServer = overrideServer;
            _serverIPv4 = _overrideServer ? ipv4 : string.Empty;
            _serverIPv6 = _overrideServer ? ipv6 : string.Empty;
            _serverPort = _overrideServer ? port : 0;
        }

        public string ServerIPv4
        {
            get => _serverIPv4;
            set => _serverIPv4 = value;
        }

        public string ServerIPV6
        {
            get => _serverIPv6;
            set => _serverIPv6 = value;
        }

        public int ServerPort
        {
            get => _serverPort;
            set => _serverPort = value;
        }

        public bool OverrideServer
        {
            get => _overrideServer;
            set => _overrideServer = value;
        }
    }

    /// <summary>
    /// Every flag is false until set.
    /// </summary>
    [Serializable]
    public class FeatureSettings
    {
        public FeatureSettings()
        {
        }
        
        public bool IntroVideo { get; set; }
        
        public bool SpecateGame { get; set; }

        public bool CustomGames { get; set; }
        
        public bool Loopback { get; set; }

        public bool QuickPlay { get; set; }

        public bool HomeNavigation { get; set; }

        public bool PlayButton { get; set; }

        public bool Armory { get; set; }

        public bool Store { get; set; }

        public bool Profile { get; set; }

        public bool Clan { get; set; }

        public bool OmniMenu { get; set; }

        public bool LobbySummary { get; set; }

        public bool HomeValor { get; set; }

        public bool EndRoundRewards { get; set; }

        public bool Leaderboard { get; set; }

        public bool Settings { get; set; }

        public bool CheckPlatform { get; set; }

        public bool GameFriendInvite { get; set; }

        public bool CurrencyView { get; set; }
    }

    /// <summary>
    /// One platform's name with its pair of analytics keys.
    /// </summary>
    [Serializable]
    public class GAPlatforms
    {
        public GAPlatforms()
        {
        }

        public String PlatformName { get; set; }

        public String GAGameKey { get; set; }

        public String GASecretKey { get; set; }
    }

    [Serializable]
    public class AnalyticsSettings
    {
        public AnalyticsSettings()
        {
        }

        public GAPlatforms[] GAPlatforms { get; set; }

        public String UnityCloudID { get; set; }

        public String UnityCloudName { get; set; }

        public String UnityCloudCompanyName { get; set; }
    }

    [Serializable]
    public sealed class BuildSettings
    {
        private RealTimeServerSettings _serverSettings;
        private LogSettings _logSettings;
        private bool _invalidSettings;
        private APISettings _apiSettings;
        private FeatureSettings _featureSettings;
        
        /// <summary>
        /// Marks the settings valid or invalid and, unlike the other constructors, builds log
        /// settings that accept every level and print stack traces. Server, feature and analytics
        /// settings stay null.
        /// </summary>
        public BuildSettings(bool invalidSetings, APISettings aPISettings)
            : this(null, null, aPISettings, null, null,null)
        {
            _invalidSettings = invalidSetings;
            _logSettings = new LogSettings
            {
                LogLevel = LogLevel.All,
                Host = "203.0.113.10",
                Facility = "UnityClient",
                Port = 12203,
                PrintStackTrace = true
            };
        }

        public BuildSettings()
            : this(null, null, null, null, null, null)
        {
            // Placeholder API settings: empty strings, -1 for the numeric argument and device
            // authentication.
            _apiSettings = new APISettings(string.Empty, string.Empty, string.Empty, string.Empty,
                string.Empty, -1, AuthenticationType.Device);
        }

        /// <summary>
        /// Stores every argument as given, nulls included.
        /// </summary>
        public BuildSettings(RealTimeServerSettings realTimeSettings, LogSettings logSettings, APISettings apiSettings,
            FeatureSettings featureSettings, AnalyticsSettings analyticsSettings, string oneSignalAPIKey)
        {
            _serverSettings = realTimeSettings;
            _logSettings = logSettings;
            _apiSettings = apiSettings;
            _featureSettings = featureSettings;
            AnalyticsSettings = analyticsSettings;
            OneSignalAPIKey = oneSignalAPIKey;
        }

        public RealTimeServerSettings ServerSettings
        {
            get => _serverSettings;
            set => _serverSettings = value;
        }

        public LogSettings LogSettings
        {
            get => _logSettings;
            set => _logSettings = value;
        }

        /// <summary>
        /// Set only by the invalid-flag constructor; JsonIgnore keeps it out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool Invalid => _invalidSettings;

        /// <summary>
        /// Has no setter, so only the constructors assign it.
        /// </summary>
        public APISettings APISettings => _apiSettings;
        
        public FeatureSettings FeatureSettings
        {
            get => _featureSettings;
            set => _featureSettings = value;
        }

        public AnalyticsSettings AnalyticsSettings { get; set; }

        public string OneSignalAPIKey { get; set; }
    }
}
