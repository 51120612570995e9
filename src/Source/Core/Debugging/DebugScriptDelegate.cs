namespace Source.Core.Debugging
{
    /// <summary>
    /// Action to run non-specific, ad-hoc debugging code 
    /// </summary>
    public delegate void DebugScriptHandler();
}
