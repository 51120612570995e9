// Stand-in for the logger interface the Neon engine writes to (GameEngine.Logger, GameEntity.Logger,
// GameServer.DebugLogger). The game's SBM.Logging.ISBMLog has this member set and extends it, so the
// game passes its own logger to the engine.
using System;

namespace Neon.Logging
{
    public interface ILog
    {
        void Log(string message, params object[] args);
        void LogWarning(string message, params object[] args);
        void LogError(string message, params object[] args);
        void LogException(Exception e);

        /// <summary>An exception described by a format string; logged as an error unless the logger does better.</summary>
        void LogException(string message, params object[] args) => LogError(message, args);
    }
}
