/*
 * Signal whose single payload is a PickupDespawnInfo struct, which bundles five values into one
 * argument.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Core.ZalbenexClientService;

public struct PickupDespawnInfo
{
    public BasePlayerController _basePlayerController;
    public SpawnItemType _spawnItemType;
    public bool _isLocalPlayer;
    public Vector2 _position;
    public short _duration;
    
    /// <summary>
    /// Copies each argument into its matching field, and because duration is a short it can hold at
    /// most 32767.
    /// </summary>
    public PickupDespawnInfo(BasePlayerController controller, SpawnItemType spawnItemType, bool isLocalPlayer, Vector2 position, short duration)
    {
        _basePlayerController = controller;
        _spawnItemType = spawnItemType;
        _isLocalPlayer = isLocalPlayer;
        _position = position;
        _duration = duration;
    }
}

public sealed class PickupDespawnedSignal : Signal<PickupDespawnInfo>
{
    
}
