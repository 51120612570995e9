using System;
using System.Collections.Generic;
using System.Reflection;
using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// Builds one <typeparamref name="TFactory"/> per key from (prefab, pool size), injects it through the
    /// depot's container and initializes it.
    /// </summary>
    public class MonoDepot<TObj, TFactory> : IMonoDepot<TObj, TFactory>, IDisposable
        where TObj : Component, IPoolable where TFactory : MonoFactory<TObj>
    {
        private readonly int _defaultPoolSize;
        private DiContainer _container;

        public MonoDepot(int defaultPoolSize = 10)
        {
            _defaultPoolSize = defaultPoolSize;
        }

        public Dictionary<int, TFactory> Depot { get; } = new Dictionary<int, TFactory>();

        [Inject]
        private IContainer Container
        {
            set => _container = value as DiContainer;
        }

        public bool Contains(int key)
        {
            return Depot.ContainsKey(key);
        }

        /// <summary>
        /// Adds a pool of <paramref name="prefab"/> under <paramref name="key"/>; a negative size means the depot's default.
        /// </summary>
        public void AddFactory(int key, TObj prefab, int poolSize = -1)
        {
            var factory = (TFactory)Activator.CreateInstance(typeof(TFactory),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { prefab, poolSize < 0 ? _defaultPoolSize : poolSize }, null);
            if (_container != null)
            {
                _container.InjectOnly(factory);
            }

            factory.Initialize();
            Depot[key] = factory;
        }

        public TObj Spawn(int key)
        {
            return Depot.TryGetValue(key, out TFactory factory) ? factory.Spawn() : null;
        }

        /// <summary>
        /// Destroys every pool and forgets them.
        /// </summary>
        public void Clear()
        {
            foreach (TFactory factory in Depot.Values)
            {
                factory.Dispose();
            }

            Depot.Clear();
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
