/*
 * Read-only end-of-round data: round stats, a new bounty slot, level, XP, valor, weapon types, the
 * local player's avatar and weapon IDs, and loadouts.
 */
using Source.Core.ZalbenexClientService;
using Source.Core.WebServices.Data;

using NorviRio.Core;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
	public interface IEndRoundRewardsViewModel
	{
		RoundEndStats RoundEndStats { get; }
		BountySlot NewBounty { get; }
		int LevelID { get; }
		int XP { get; }
		int Valor { get; }
		PlayerWeaponType[] WeaponTypes { get; }
		int LocalPlayerAvatarID { get; }
		int LocalPlayerWeaponID { get; }
		LoadoutInfo[] Loadouts { get; }
	}
}
