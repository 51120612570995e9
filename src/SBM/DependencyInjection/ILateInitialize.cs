namespace SBM.DependencyInjection
{
    /// <summary>
    /// Called after every <see cref="IInitialize.Initialize"/> of the context has run.
    /// </summary>
    public interface ILateInitialize
    {
        void LateInitialize();
    }
}
