using System;
using System.Collections.Generic;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Context;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// A pool of copies of a prefab. Initialize makes the first <c>_initialSize</c> copies and releases them;
    /// Spawn hands out a released copy, making a new one when all are out. Copies are instantiated and injected
    /// through the container that injected the factory (those a subclass instantiated itself, when first spawned).
    /// </summary>
    public class MonoFactory<T> : IFactory<T>, IInitialize, IDisposable where T : Component, IPoolable
    {
        protected T _prefab;
        protected List<T> _objects;
        protected int _initialSize;
        protected int _poolSize;

        private DiContainer _container;

        public MonoFactory(T prefab, int initialSizeArg = 10)
        {
            _prefab = prefab;
            _initialSize = initialSizeArg;
            _poolSize = initialSizeArg;
            _objects = new List<T>(Math.Max(initialSizeArg, 0));
        }

        public List<T> Objects => _objects;

        public int PoolSize => _poolSize;

        [Inject]
        private IContainer Container
        {
            set => _container = value as DiContainer;
        }

        public virtual void Initialize()
        {
            while (_objects.Count < _initialSize)
            {
                T value = NewObject();
                if (value == null)
                {
                    break;
                }

                value.Release();
            }

            _poolSize = _objects.Count;
        }

        public virtual T Spawn()
        {
            T value = null;
            foreach (T candidate in _objects)
            {
                if (candidate != null && !candidate.Active)
                {
                    value = candidate;
                    break;
                }
            }

            if (value == null)
            {
                value = NewObject();
                if (value == null)
                {
                    return null;
                }

                // The pool is at least its initial size (copies made before Initialize count towards it)
                _poolSize = Math.Max(_poolSize, _objects.Count);
            }
            else if (_container != null && DiContainer.OwnerOf(value) == null)
            {
                // A copy that a subclass made with a plain Instantiate joins the container when first handed out.
                foreach (ContextBehaviour context in _container.InjectGameObject(value.gameObject))
                {
                    context.Run(_container);
                }
            }

            value.Create();
            return value;
        }

        public virtual void Despawn(T value)
        {
            if (value != null)
            {
                value.Release();
                // The copies handed out stay in front of those released, which keep their order in the hierarchy
                _objects.Remove(value);
                int index = GetTotalActive();
                int place = value.transform.GetSiblingIndex();
                while (index < _objects.Count && _objects[index] != null && _objects[index].transform.GetSiblingIndex() < place)
                {
                    index++;
                }

                _objects.Insert(index, value);
            }
        }

        public int GetTotalActive()
        {
            int count = 0;
            foreach (T value in _objects)
            {
                if (value != null && value.Active)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns every copy to the pool.
        /// </summary>
        public virtual void Clear()
        {
            foreach (T value in _objects)
            {
                if (value != null && value.Active)
                {
                    value.Release();
                }
            }
        }

        /// <summary>
        /// Destroys every copy.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (T value in _objects)
            {
                if (value != null)
                {
                    Object.Destroy(value.gameObject);
                }
            }

            _objects.Clear();
            _poolSize = 0;
        }

        private T NewObject()
        {
            if (_prefab == null)
            {
                Debug.LogError("MonoFactory<" + typeof(T).Name + "> has no prefab");
                return null;
            }

            T value = _container != null ? _container.Instantiate(_prefab) : Object.Instantiate(_prefab);
            _objects.Add(value);
            return value;
        }
    }
}
