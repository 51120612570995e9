namespace SBM.DependencyInjection
{
    /// <summary>
    /// Called when the context is torn down, before any Dispose.
    /// </summary>
    public interface IEarlyDisposable
    {
        void EarlyDispose();
    }
}
