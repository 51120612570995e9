namespace Source.Core.Debugging
{
    /// <summary>
    ///     A debug script.
    /// </summary>
    public class DebugScript
    {
        public DebugScriptHandler Handler;
    }
}
