/*
 * Serializable data mapping sprite atlas tags to the asset bundles that hold them. Each
 * SpriteAtlasLocation pairs one tag with one bundle name, and SpriteAtlasMap stores a list of them
 * as a ScriptableObject asset that ResourceService loads and searches by tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Core.ResourceServices
{
    [Serializable]
    public struct SpriteAtlasLocation
    {
        /// <summary>
        /// SerializeField lets Unity save these private fields in the asset while code reads them
        /// only through the properties.
        /// </summary>
        [SerializeField]
        private string _spriteAtlasTag;

        [SerializeField]
        private string _assetBudleName;

        public SpriteAtlasLocation(string assetBundleName, string spriteAtlasTag)
        {
            _assetBudleName = assetBundleName;
            _spriteAtlasTag = spriteAtlasTag;
        }

        public string AsssetBundleName => _assetBudleName;
        public string SpriteAtlasTag => _spriteAtlasTag;

        public override string ToString()
        {
            return $"AssetBundleName: {_assetBudleName} SpriteAtlasTag: {_spriteAtlasTag}";
        }
    }

    /// <summary>
    /// The list order decides which entry wins when two entries share a tag, because the lookup
    /// stops at the first match.
    /// </summary>
    public sealed class SpriteAtlasMap : ScriptableObject
    {
        [SerializeField]
        private List<SpriteAtlasLocation> _atlases;

        public List<SpriteAtlasLocation> Atlases
        {
            get => _atlases;

            set => _atlases = value;
        }
    }
}
