namespace SBM.Tickers
{
    /// <summary>
    /// Common base of the ticker interfaces.
    /// </summary>
    public interface IBaseTicker
    {
    }
}
