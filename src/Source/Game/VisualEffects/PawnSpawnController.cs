/*
 * Creates spawn pods on request and hands them back to the factory once their despawn animation
 * ends. Spawn takes a pod from SpawnPodFactory, starts it at the given position and normal, and
 * subscribes to its DespawnAnimationComplete event. The handler unsubscribes and despawns that
 * same instance, so each subscription lasts for a single spawn cycle.
 */
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Game.Factories;
using System;
using NorviRio.Core;
using SBM.Logging;
using UnityEngine;

namespace Source.Game.VisualEffects
{
    /// <summary>
    /// Controller which will create spawn pods for new pawn spawning.
    /// </summary>
    public sealed class PawnSpawnController : IPawnSpawnController, IInitialize, IDisposable
    {
        private ISBMLog    _logger;
        private SpawnPodFactory            _spawnPodFactory;

        public PawnSpawnController()
        {

        }

        [Inject]
        public ISBMLog Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        [Inject]
        public SpawnPodFactory SpawnPodFactory
        {
            get { return _spawnPodFactory; }
            set { _spawnPodFactory = value; }
        }

        public void Initialize()
        {
            if (_spawnPodFactory == null)
            {
                _logger.LogError("Spawn pod factory reference not injected!");
            }
        }

        public void Dispose()
        {
            _spawnPodFactory = null;
            _logger = null;
        }

        public void Spawn(Vector2 position, Vector2 normal)
        {
            // Without an injected factory, or when it returns null, the request is dropped without
            // logging.
            if(_spawnPodFactory != null)
            {
                SpawnPod spawnPod = _spawnPodFactory.Spawn();
                if (spawnPod != null)
                {
                    spawnPod.Spawn(position, normal);
                    spawnPod.DespawnAnimationComplete += OnDespawnAnimationComplete;
                }
            }
        }

        private void OnDespawnAnimationComplete(SpawnPod instance)
        {
            if (instance != null)
            {
                // Spawn adds this handler on every use, so removing it here keeps a pod that the
                // factory hands out again from firing it twice.
                instance.DespawnAnimationComplete -= OnDespawnAnimationComplete;
                _spawnPodFactory.Despawn(instance);
            }
        }
    }
}
