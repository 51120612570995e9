/*
 * Unity component that supplies an IBountyOpenContext from Inspector-set fields: box rarity,
 * reward type, reward ID and blueprint count.
 */
using Source.Core.WebServices.Data;
using Source.Game.UI.Menus.BountyBoxOpen;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestBountyOpenContext : MonoBehaviour, IBountyOpenContext
    {
        [SerializeField] private BountyRarity _boxRarity;
        [SerializeField] private BountyRewardType _rewardType;
        [SerializeField] private int _rewardID;
        [SerializeField] private int _blueprintsCollected;
        
        public BountyRarity BoxRarity
        {
            get => _boxRarity;
            set => _boxRarity = value;
        }

        public BountyRewardType RewardType
        {
            get => _rewardType;
            set => _rewardType = value;
        }

        public int RewardID
        {
            get => _rewardID;
            set => _rewardID = value;
        }

        /// <summary>
        /// This property has no setter, so the count can be changed only through the serialized
        /// field, for example in the Inspector.
        /// </summary>
        public int BlueprintsCollected => _blueprintsCollected;
    }
}
