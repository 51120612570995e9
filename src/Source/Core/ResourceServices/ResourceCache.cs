/*
 * Holds loaded Unity objects by name, with a reference count for each entry. CacheAsset adds an
 * entry at count 1, GetAsset adds one per fetch, and ReleaseAsset removes one, dropping the entry
 * at zero.
 */
using System;
using System.Collections.Generic;
using SBM.Logging;
using UnityEngine;

namespace Source.Core.ResourceServices
{
  public sealed class ResourceCache : IDisposable
  {
    private ISBMLog _logger = null;
    private Dictionary<string, ReferencedAsset> _cache;

    public Dictionary<string, ReferencedAsset> Cache => _cache;

    public ResourceCache(ISBMLog logger)
    {
      /* Default constructor, create the cache */
      _logger = logger;
      _cache = new Dictionary<string, ReferencedAsset>(new StringComparer());
    }

    public void Dispose() { ClearCache(); }

    public bool ContainsAssets(string assetName)
    {
      ReferencedAsset referencedAsset = null;
      return _cache.TryGetValue(assetName, out referencedAsset);
    }

    public void CacheAsset(string assetName, UnityEngine.Object asset)
    {
      /* Lets make sure we don't already have it first */
      ReferencedAsset referencedAsset = null;
      if (asset != null)
      {
        // A name already present keeps its first asset and its count, so this call adds no
        // reference.
        if (_cache.TryGetValue(assetName, out referencedAsset) == false)
        {
          /* Create our referenced asset entry */
          ReferencedAsset newAsset = new ReferencedAsset(asset);

          /* Stored it in the caches */
          _cache.Add(assetName, newAsset);
        }
      }
      else
      { _logger.LogError("Attempting to cache a null asset! AssetName: {0}", assetName); }
    }

    /// <summary>
    /// Expects the name to be cached already, as ContainsAssets checks; "as T" yields null when the
    /// stored object is another type, though the count still rises.
    /// </summary>
    public T GetAsset<T>(string assetName) where T : UnityEngine.Object
    {
      ReferencedAsset tmp = null;
      _cache.TryGetValue(assetName, out tmp);
      tmp.ReferenceCount++;
      return tmp.Asset as T;
    }

    public void ReleaseAsset(string assetName)
    {
      /* Lets see if it is already in our cache */
      ReferencedAsset referencedAsset = null;
      if (_cache.TryGetValue(assetName, out referencedAsset))
      {
        referencedAsset.ReferenceCount--;
        // Example: CacheAsset gives 1, one GetAsset makes it 2, and the second ReleaseAsset brings
        // it to 0 and removes the entry; an unknown name is ignored.
        if (referencedAsset.ReferenceCount <= 0)
        {
          if (_cache.Remove(assetName) == false)
          { _logger.LogError("Unable to remove cached asset Name: {0}", assetName); }
          else
          { referencedAsset = null; }
        }
      }
    }

    /// <summary>
    /// Drops every entry whatever its count; Dispose calls this.
    /// </summary>
    internal void ClearCache()
    { _cache.Clear(); }
  }
}
