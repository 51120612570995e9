/*
 * Callback shapes for loading Unity objects: one for a single asset, one taking several as params,
 * and one for an array of found assets.
 */
using UnityEngine;

namespace Source.Core.ResourceServices
{
    public delegate void AssetLoadedHandler<T>(T asset) where T : Object;

    public delegate void AssetsLoadedHandler<in T>(params T[] assets) where T : Object;
    
    public delegate void AssetsFoundHandler<in T>(T[] assetsFound) where T : Object;
}
