/*
 * Read-write pair of a reward kind and a reward ID.
 */
namespace Source.Game.UI.Menus.BountyBoxOpen
{
	public interface IBlueprintCompleteContext
	{
		BountyRewardType RewardType { get; set; }
		int RewardID { get; set; }
	}
}
