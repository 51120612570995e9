namespace SBM.Logging
{
    /// <summary>
    /// The least severe message a logger writes.
    /// </summary>
    public enum LogLevel
    {
        All,
        Warning,
        Error,
        None
    }
}
