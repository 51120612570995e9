namespace SBM.Tickers
{
    /// <summary>
    /// Ticked each frame only while <see cref="ConditionalRate"/> is true.
    /// </summary>
    public interface IVariableTickable : IBaseTicker
    {
        bool ConditionalRate { get; }

        void VariableTick();
    }
}
