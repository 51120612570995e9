/*
 * Places a pooled preview object at each scheduled pickup location. Initialize hooks the injected
 * schedule signal and creates a depot, and Dispose unhooks the handler and clears the depot. Each
 * event looks up the pickup's visual data, adds a factory for that pickup type on first use,
 * spawns an instance at the location and hands it both timing values. The property setters must be
 * injected before Initialize runs, because it reads the signal and the logger.
 */
using System;
using NorviRio.Core;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using Source.Game.Data;
using Source.Game.Objects.Pickups;
using UnityEngine;

namespace Source.Core.ZalbenexClientService;

public sealed class PickupVisualService : IInitialize, IDisposable
{
    /// <summary>
    /// Size argument passed to the depot that Initialize creates.
    /// </summary>
    private const int DefaultPoolSize = 2;

    private PickupSpawnScheduledSignal _pickupSpawnScheduledSignal;
    private IVisualDataService _visualDataService;
    private IMonoDepot<ScheduledPickupObject, ScheduledPickupFactory> _pickupDepot;
    private ISBMLog _logger;
    
    /// <summary>
    /// Adds nothing to MonoFactory, and exists only to give the depot a concrete type for its
    /// factory type parameter.
    /// </summary>
    private class ScheduledPickupFactory : MonoFactory<ScheduledPickupObject>
    {
        public ScheduledPickupFactory(ScheduledPickupObject obj, int initialSize) : base(obj, initialSize)
        {
        }
    }
    
    [Inject] public PickupSpawnScheduledSignal PickupSpawnScheduledSignal { set => _pickupSpawnScheduledSignal = value; }
    [Inject] public IVisualDataService VisualDataService { set => _visualDataService = value; }
    [Inject] public ISBMLog Logger { set => _logger = value; }

    public void Initialize()
    {
        // Without the signal the service logs an error and keeps running, but it will never spawn
        // a preview.
        if (_pickupSpawnScheduledSignal != null)
            _pickupSpawnScheduledSignal.Event += OnPickupSpawnScheduled;
        else
            _logger.LogError("Failed to inject PickupSpawnScheduledSignal");

        _pickupDepot = new MonoDepot<ScheduledPickupObject, ScheduledPickupFactory>(DefaultPoolSize);
    }

    public void Dispose()
    {
        if (_pickupSpawnScheduledSignal != null)
            _pickupSpawnScheduledSignal.Event -= OnPickupSpawnScheduled;

        // The null-conditional handles Dispose running before Initialize has created the depot.
        _pickupDepot?.Clear();
    }

    private void OnPickupSpawnScheduled(SpawnItemType pickupType, Vector2 pickupLocation, double pickupCountdown, double pickupSpawned)
    {
        // The enum value is the depot key, so each pickup type gets its own factory.
        int key = (int)pickupType;
        
        PickupVisualData visual = _visualDataService.GetPickup(pickupType);
        // Pickup types that have no preview prefab are skipped entirely.
        if (visual.PickupPreviewObject == null)
            return;

        // A type's factory is added on its first event, and later events for the same type reuse
        // it.
        if (!_pickupDepot.Contains(key))
            _pickupDepot.AddFactory(key, visual.PickupPreviewObject);

        var pickup = _pickupDepot.Spawn(key);
        // Converting the Vector2 to a Vector3 sets z to 0.
        pickup.Transform.position = (Vector3)pickupLocation;
        // Both timing values from the signal are passed through unchanged, in the order they were
        // received.
        pickup.SetScheduledDespawn(pickupCountdown, pickupSpawned);
    }
}
