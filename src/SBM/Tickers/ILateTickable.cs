namespace SBM.Tickers
{
    /// <summary>
    /// Ticked once a frame by its context, after every Tick (LateUpdate).
    /// </summary>
    public interface ILateTickable : IBaseTicker
    {
        void LateTick();
    }
}
