using System.Collections.Generic;

namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// A pool of <typeparamref name="T"/>: Spawn takes a free object (making one when none is free), Despawn returns it.
    /// </summary>
    public interface IFactory<T>
    {
        /// <summary>
        /// Every object of the pool, out or not.
        /// </summary>
        List<T> Objects { get; }

        T Spawn();

        void Despawn(T value);

        void Clear();

        /// <summary>
        /// How many objects are out of the pool.
        /// </summary>
        int GetTotalActive();
    }
}
