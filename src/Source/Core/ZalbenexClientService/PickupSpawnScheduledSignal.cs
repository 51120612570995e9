/*
 * Signal carrying an item type, a Vector2 position and two doubles, and consumed by
 * PickupVisualService.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Core.ZalbenexClientService;

public sealed class PickupSpawnScheduledSignal : Signal<SpawnItemType, Vector2, double, double>
{
    
}
