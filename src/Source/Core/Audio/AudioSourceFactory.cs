/*
 * Pools PoolableAudioSource instances under one persistent "AudioSources" parent object.
 * Initialize builds the parent and pre-creates the initial pool, Spawn puts any parentless source
 * back under that parent, and Dispose tears down the pool before destroying the parent.
 */
using SBM.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Core.Audio
{
    /// <summary>
    /// Factory class for returning a <c>PoolableAudioSource</c> component.
    /// </summary>
    internal class AudioSourceFactory : MonoFactory<PoolableAudioSource>
    {
        private Transform _parent;

        public AudioSourceFactory(PoolableAudioSource prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }

        public override void Initialize()
        {
            GameObject gameObject = new GameObject("AudioSources");
            GameObject.DontDestroyOnLoad(gameObject);

            _parent = gameObject.GetComponent<Transform>();
            // hierarchyCapacity presizes the parent's transform hierarchy for the expected number
            // of children.
            _parent.hierarchyCapacity = _initialSize;

            // ReferenceEquals bypasses Unity's overloaded null check, so only a truly unassigned
            // prefab skips the prefill; the prefill also needs _objects to exist.
            if (!object.ReferenceEquals(_prefab, null) && _objects != null)
            {
                for (int i = 0; i < _initialSize; ++i)
                {
                    PoolableAudioSource obj = GameObject.Instantiate<PoolableAudioSource>(_prefab, _parent);
                    // Each prefilled source is released before it is stored, so the pool holds
                    // them in their released state.
                    obj.Release();
                    _objects.Add(obj);
                }
            }

            _poolSize = _initialSize;
        }

        public override PoolableAudioSource Spawn()
        {
            PoolableAudioSource source = base.Spawn();

            // A source that comes back without a parent is reattached under the pool's parent
            // object.
            if (source.Transform.parent == null)
            {
                source.Transform.SetParent(_parent);
            }

            return source;
        }

        public override void Dispose()
        {
            base.Dispose();

            if (_parent != null)
            {
                GameObject.Destroy(_parent.gameObject);
            }
        }
    }
}
