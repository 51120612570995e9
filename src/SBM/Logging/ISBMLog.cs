using Neon.Logging;

namespace SBM.Logging
{
    /// <summary>
    /// The framework's logger; the message is a composite format string when args are given.
    /// It is the Neon engine's logger interface too, so the game hands its own logger to the engine.
    /// </summary>
    public interface ISBMLog : ILog
    {
    }
}
