namespace SBM.Tickers
{
    /// <summary>
    /// Called from the context's OnDrawGizmos.
    /// </summary>
    public interface IGizmoTicker : IBaseTicker
    {
        void OnDrawGizmos();
    }
}
