/*
 * Invalid is -1; XPCoin is 0, BountyIndicator 1; Num equals 2, their count.
 */
using Source.Game.Objects.Players.Client;

using UnityEngine;
using SBM;

namespace Source.Game.UI.Gameplay
{
	public enum PlayerSeekerType
	{
		Invalid = -1,
		XPCoin,
		BountyIndicator,
		Num
	}
}
