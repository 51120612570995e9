/*
 * Pairs a cached Unity object with its count of holders, starting at one.
 */
using UnityEngine;

namespace Source.Core.ResourceServices
{
  public class ReferencedAsset
  {
    public Object Asset;
    public int ReferenceCount;

    public ReferencedAsset(Object asset)
    {
      Asset = asset;
      ReferenceCount = 1;
    }
  }
}
