/*
 * Unity component that supplies an IBlueprintCompleteContext whose reward type and ID come from
 * fields set in the Inspector.
 */
using SBM;
using Source.Game.UI.Menus.BountyBoxOpen;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestBlueprintCompleteContext : SBMBehaviour, IBlueprintCompleteContext
    {
        [SerializeField] private BountyRewardType _rewardType;
        [SerializeField] private int _weaponID;
        
        public BountyRewardType RewardType
        {
            get => _rewardType;
            set => _rewardType = value;
        }

        /// <summary>
        /// RewardID reads and writes the _weaponID field.
        /// </summary>
        public int RewardID
        {
            get => _weaponID;
            set => _weaponID = value;
        }
    }
}
