/*
 * Settable box rarity, reward kind and reward ID, plus a read-only BlueprintsCollected count.
 */
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
	public interface IBountyOpenContext
	{
		BountyRarity BoxRarity { get; set; }
		BountyRewardType RewardType { get; set; }
		int RewardID { get; set; }
		int BlueprintsCollected { get; }
	}
}
