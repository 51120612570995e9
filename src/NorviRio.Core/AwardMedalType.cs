/*
 * Names the medals a player can earn, each taking the next integer after Invalid's zero, in
 * declaration order.
 */
namespace NorviRio.Core
{
	/// <summary>
	/// Medals a player can earn during a match.
	/// </summary>
	public enum AwardMedalType
	{
		/// <summary>
		/// Zero, which is also the value of an AwardMedalType that was never set.
		/// </summary>
		Invalid,
		FirstBlood,
		DoubleKill,
		TripleKill,
		UltraKill,
		KillingSpree,
		Rampage,
		Unstoppable,
		Massacre,
		Bloodbath,
		Longshot,
		TrickShot,
		Nemesis,
		Payback,
		Killjoy,
		Doomslayer,
		Medieval,
		Skewered,
		Stuck,
		HotPotato,
		HailMary,
		TooSoon,
		FromTheGrave,
		Supernatural,
		PorkChopSandwhiches,
		MindTheGap,
		Grindhouse,
		FriendsWithBenefits,
		Clusterluck,
		BadLuck,
		BadBlood,
		AssistedSuicide,
		Assistant,
		/// <summary>
		/// Putting a member anywhere but last shifts the value of every member after it.
		/// </summary>
		Accomplice,
	}
}
