/*
 * Carries the opened bounty box's rarity and reward from the opening flow to the open screen. It
 * also reports, from the player cache, how many blueprints the player holds for that reward.
 */
using Source.Core.Caches;
using Source.Core.WebServices.Data;
using SBM.DependencyInjection;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyOpenContext : IBountyOpenContext
    {
        public BountyRarity BoxRarity { get; set; }
        public BountyRewardType RewardType { get; set; }
        public int RewardID { get; set; }

        private IPlayerCache _playerCache;
        [Inject] private IPlayerCache PlayerCache { set { _playerCache = value; } }

        /// <summary>
        /// Returns 0 when the reward is not a blueprint or when the player cache has no entry for
        /// the reward ID.
        /// </summary>
        public int BlueprintsCollected
        {
            get
            {
                if (RewardType == BountyRewardType.WeaponBlueprint)
                {
                    PlayerWeaponType weaponData = _playerCache.GetWeaponType(RewardID);

                    if (weaponData != null)
                    {
                        return weaponData.BluePrintsCollected;
                    }
                }
                else if (RewardType == BountyRewardType.PerkBlueprint)
                {
                    PlayerPerkData playerPerkData = _playerCache.GetPlayerPerk(RewardID);

                    if (playerPerkData != null)
                    {
                        return playerPerkData.BlueprintsCollected;
                    }
                }

                return 0;
            }
        }
    }
}
