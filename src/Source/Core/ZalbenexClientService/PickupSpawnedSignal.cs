/*
 * Signal type carrying a SpawnItemType followed by a Unity Vector2 position.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Core.ZalbenexClientService;

public sealed class PickupSpawnedSignal : Signal<SpawnItemType, Vector2>
{
}
