using System;

namespace SBM.Logging
{
    /// <summary>
    /// The framework's logger; the message is a composite format string when args are given.
    /// </summary>
    public interface ISBMLog
    {
        void Log(string message, params object[] args);

        void LogWarning(string message, params object[] args);

        void LogError(string message, params object[] args);

        void LogException(Exception e);
    }
}
