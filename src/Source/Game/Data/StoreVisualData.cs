/*
 * Asset, created from the Data/Store Visual menu, that names an asset bundle and an asset within
 * it, both exposed read-only.
 */
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Store Visual")]
    public sealed class StoreVisualData : VisualInfo
    {
        [SerializeField]
        private string _assetBundleName;

        [SerializeField]
        private string _assetName;

        public string AssetBundleName => _assetBundleName;
        public string AssetName => _assetName;
    }
}
