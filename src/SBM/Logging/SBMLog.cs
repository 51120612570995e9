/*
 * Each call is checked against the shared Settings level, formatted with its arguments, prefixed
 * with the source name and passed to the matching Debug method.
 */
using System;
using UnityEngine;

namespace SBM.Logging
{
    /// <summary>
    /// Writes to Unity's console, each line prefixed with the logger's source name.
    /// </summary>
    public sealed class SBMLog : ISBMLog
    {
        /// <summary>
        /// Settings shared by every logger; messages below <see cref="LogSettings.LogLevel"/> are dropped.
        /// </summary>
        public static LogSettings Settings { get; set; } = new LogSettings { LogLevel = LogLevel.All };

        private readonly string _source;

        public SBMLog(string source = null)
        {
            _source = source;
        }

        public void Log(string message, params object[] args)
        {
            if (Enabled(LogLevel.All))
            {
                Debug.Log(Format(message, args));
            }
        }

        public void LogWarning(string message, params object[] args)
        {
            if (Enabled(LogLevel.Warning))
            {
                Debug.LogWarning(Format(message, args));
            }
        }

        public void LogError(string message, params object[] args)
        {
            if (Enabled(LogLevel.Error))
            {
                Debug.LogError(Format(message, args));
            }
        }

        public void LogException(Exception e)
        {
            if (Enabled(LogLevel.Error))
            {
                // Passing null arguments skips string.Format, so braces in the exception's text
                // are written as they are.
                Debug.LogError(Format(Settings != null && Settings.PrintStackTrace ? e.ToString() : e.GetType().Name + ": " + e.Message, null));
            }
        }

        private static bool Enabled(LogLevel level)
        {
            // Levels rise from All to None. Example: Warning drops Log calls but writes warnings
            // and errors, and None drops every call. A null Settings writes everything.
            return Settings == null || level >= Settings.LogLevel;
        }

        private string Format(string message, object[] args)
        {
            string text = message ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(text, args);
                }
                catch (FormatException)
                {
                    // A message whose placeholders don't fit its arguments is kept with the
                    // arguments appended, e.g. "Hit {1}" with 5 gives "Hit {1} 5".
                    text = text + " " + string.Join(", ", args);
                }
            }

            // Example: source "Player" and text "ready" give "[Player] ready".
            return string.IsNullOrEmpty(_source) ? text : "[" + _source + "] " + text;
        }
    }
}
