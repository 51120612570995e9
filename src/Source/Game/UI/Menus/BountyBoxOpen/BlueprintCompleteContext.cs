/*
 * Holds the reward type and ID that the blueprint completion screen reads.
 */
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BlueprintCompleteContext : IBlueprintCompleteContext
    {
        public BountyRewardType RewardType { get; set; }
        public int RewardID { get; set; }
    }
}
