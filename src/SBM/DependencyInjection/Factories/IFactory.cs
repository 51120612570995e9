namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// A pool of <typeparamref name="T"/>: Spawn takes a free object (making one when none is free), Despawn returns it.
    /// </summary>
    public interface IFactory<T>
    {
        T Spawn();

        void Despawn(T value);

        void Clear();
    }
}
