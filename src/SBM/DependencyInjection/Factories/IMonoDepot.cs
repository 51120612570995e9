using System.Collections.Generic;
using UnityEngine;

namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// A set of pools keyed by an id, one <typeparamref name="TFactory"/> per prefab.
    /// </summary>
    public interface IMonoDepot<TObj, TFactory> where TObj : Component, IPoolable where TFactory : MonoFactory<TObj>
    {
        Dictionary<int, TFactory> Depot { get; }

        bool Contains(int key);

        void AddFactory(int key, TObj prefab, int poolSize = -1);

        TObj Spawn(int key);

        void Clear();
    }
}
