using System;

namespace SBM.Logging
{
    /// <summary>
    /// Logging settings of a build. Host, Facility and Port name a remote log sink, which this build does not use.
    /// </summary>
    [Serializable]
    public class LogSettings
    {
        public LogLevel LogLevel { get; set; }

        public string Host { get; set; }

        public string Facility { get; set; }

        public int Port { get; set; }

        public bool PrintStackTrace { get; set; }
    }
}
