namespace SBM.Tickers
{
    /// <summary>
    /// Ticked once a frame by its context (Update).
    /// </summary>
    public interface ITickable : IBaseTicker
    {
        void Tick();
    }
}
