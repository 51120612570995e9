/*
 * Plays pickup sounds. The constructor subscribes to the spawned and despawned pickup signals.
 * Each handler looks up the pickup's PickupVisualData by item type and asks the audio service to
 * play the matching clip at the pickup's position. Spawn sounds play for every pickup, while
 * despawn sounds play only when the local player collected it. Until Dispose unsubscribes, the
 * signals' delegates keep referencing this service and keep calling it.
 */
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using System;
using NorviRio.Core;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using SBM.Logging;

namespace Source.Game.Gameplay
{
    /// <summary>
    /// Responsible for listening to pickup signals and then playing sounds based on those.
    /// </summary>
    public sealed class PickupService : IDisposable
    {
        private ISBMLog _logger;
        private PickupSpawnedSignal         _pickupSpawnedSignal;
        private PickupDespawnedSignal       _pickupDespawnedSignal;
        private IAudioService               _audioService;
        private IVisualDataService          _visualDataService;

        public PickupService(ISBMLog logger,
                             PickupDespawnedSignal pickupDespawnedSignal,
                             PickupSpawnedSignal pickupSpawnedSignal,
                             IAudioService audioService,
                             IVisualDataService visualDataService)
        {
            _logger                 = logger;
            _pickupDespawnedSignal  = pickupDespawnedSignal;
            _audioService           = audioService;
            _pickupSpawnedSignal    = pickupSpawnedSignal;
            _visualDataService = visualDataService;

            // A missing signal is only logged. The service is still built but never hears that
            // event.
            if (_pickupDespawnedSignal != null)
            {
                _pickupDespawnedSignal.Event += OnPickedupDespawned;
            }
            else
            {
                _logger.LogError("Pickup signal not found!");
            }

            if (_pickupSpawnedSignal != null)
            {
                _pickupSpawnedSignal.Event += OnPickupSpawned;
            }
            else
            {
                _logger.LogError("Pickup spawned signal not found!");
            }

            // A missing audio service is only logged, so the handlers would throw when an event
            // later fires.
            if (_audioService == null)
            {
                _logger.LogError("Audio service not found!");
            }
        }

        public void Dispose()
        {
            // The null checks mirror the constructor, where a missing signal was never subscribed
            // to.
            if (_pickupSpawnedSignal != null)
            {
                _pickupSpawnedSignal.Event -= OnPickupSpawned;
            }

            if (_pickupDespawnedSignal != null)
            {
                _pickupDespawnedSignal.Event -= OnPickedupDespawned;
            }

            _pickupDespawnedSignal  = null;
            _audioService           = null;
            _logger                 = null;
        }

        private void OnPickedupDespawned(PickupDespawnInfo info)
        {
            // Despawns by other players stay silent. Because of this check, the flag passed as
            // Play's third argument is always true.
            if (info._isLocalPlayer)
            {
                PickupVisualData visualData = _visualDataService.GetPickup(info._spawnItemType);

                _audioService.Play(visualData.PickupDespawned, info._position, info._isLocalPlayer);
            }
        }

        private void OnPickupSpawned(SpawnItemType pickupType, UnityEngine.Vector2 position)
        {
            PickupVisualData visualData = _visualDataService.GetPickup(pickupType);

            // Here the third argument is false, unlike for the despawn sound.
            _audioService.Play(visualData.PickupSpawned, position, false);
        }
    }
}
