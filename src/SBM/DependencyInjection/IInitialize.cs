namespace SBM.DependencyInjection
{
    /// <summary>
    /// Called once the object's context has installed and injected everything.
    /// </summary>
    public interface IInitialize
    {
        void Initialize();
    }
}
