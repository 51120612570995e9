/*
 * Reuses objects the container builds. Spawn takes the first listed object whose Active is false,
 * or builds and lists a new one, then calls Create. Despawn and Clear call Release and leave the
 * object listed. The Active flag that Create and Release set is the only record of which objects
 * are out, and NewObject is the only way an object joins the list.
 */
using System;
using System.Collections.Generic;
using SBM.DependencyInjection.Containers;

namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// A pool of plain objects resolved from the container (bound AsTransient, so each resolve builds and
    /// injects a new one). Initialize makes the first <c>_initialSize</c> and releases them.
    /// </summary>
    public class ObjectFactory<T> : IFactory<T>, IInitialize, IDisposable where T : class, IPoolable
    {
        protected readonly DiContainer _container;
        protected List<T> _objects;
        protected int _initialSize;
        protected int _poolSize;

        public ObjectFactory(IContainer container, int initialSize = 10)
        {
            // A container that is not a DiContainer leaves this null, and NewObject then builds
            // nothing.
            _container = container as DiContainer;
            _initialSize = initialSize;
            _poolSize = initialSize;
            // The capacity is clamped because a negative capacity throws. A negative initialSize
            // makes Initialize build nothing and PoolSize 0.
            _objects = new List<T>(Math.Max(initialSize, 0));
        }

        public List<T> Objects => _objects;

        public int PoolSize => _poolSize;

        public virtual void Initialize()
        {
            while (_objects.Count < _initialSize)
            {
                T value = NewObject();
                if (value == null)
                {
                    // Stops when the container gives no new object, so Initialize cannot loop
                    // forever.
                    break;
                }

                value.Release();
            }

            _poolSize = _objects.Count;
        }

        public virtual T Spawn()
        {
            T value = _objects.Find(candidate => !candidate.Active);
            if (value == null)
            {
                value = NewObject();
                if (value == null)
                {
                    return null;
                }

                // Example: with 3 pooled and all active, a fourth Spawn builds one and PoolSize
                // becomes 4.
                _poolSize++;
            }

            value.Create();
            return value;
        }

        public virtual void Despawn(T value)
        {
            value?.Release();
        }

        public int GetTotalActive()
        {
            int count = 0;
            foreach (T value in _objects)
            {
                if (value.Active)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns every object to the pool.
        /// </summary>
        public virtual void Clear()
        {
            foreach (T value in _objects)
            {
                if (value.Active)
                {
                    value.Release();
                }
            }
        }

        public virtual void Dispose()
        {
            Clear();
            _objects.Clear();
            _poolSize = 0;
        }

        private T NewObject()
        {
            T value = _container?.Resolve(typeof(T)) as T;
            // Rejecting an object that is already listed keeps each entry distinct; otherwise two
            // Spawns could hand out the same object.
            if (value == null || _objects.Contains(value))
            {
                UnityEngine.Debug.LogError("ObjectFactory<" + typeof(T).Name + "> cannot build a new " + typeof(T).Name);
                return null;
            }

            _objects.Add(value);
            return value;
        }
    }
}
