namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// An object kept in a pool: Create takes it out (Active), Release puts it back.
    /// </summary>
    public interface IPoolable
    {
        bool Active { get; }

        void Create();

        void Release();
    }
}
