/*
 * Five bounty entry layouts, Empty at 0 through Decrypted at 4.
 */
namespace Source.Game.UI.OmniMenu
{
	public enum BountyEntryLayout
	{
		Empty,
		Locked,
		AvailableToDecrypt,
		Decrypting,
		Decrypted
	}
}
