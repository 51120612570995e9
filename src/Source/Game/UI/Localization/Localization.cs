/*
 * Looks up fixed English display strings for team names, standings and game modes by numeric ID,
 * returning "INVALID" for any ID not in the table. The ID is cast to LocID, so callers pass the
 * enum's numeric value.
 */
using System.Collections.Generic;

namespace Source.Game.UI.Localization
{
	public sealed class Localization : ILocalization
	{
		/// <summary>
		/// The goal strings keep a # placeholder, which is returned as is; this class does not
		/// replace it.
		/// </summary>
		private static readonly Dictionary<LocID, string> _strings = new Dictionary<LocID, string>()
		{
			{ LocID.TeamOne, "Alpha" },
			{ LocID.TeamTwo, "Bravo" },
			{ LocID.standing_winning, "You're Winning" },
			{ LocID.standing_losing, "You're Losing" },
			{ LocID.standing_tied, "You're Tied" },
			{ LocID.standing_spectating, "You're Spectating" },
			{ LocID.VS, "VS" },
			{ LocID.DM_mode, "Deathmatch" },
			{ LocID.DM_goal, "First to # kills" },
			{ LocID.TDM_mode, "Team Deathmatch" },
			{ LocID.TDM_goal, "First to # kills" },
			{ LocID.CTF_mode, "Capture The Flag" },
			{ LocID.CTF_goal, "First to # captures" },
			{ LocID.DOM_mode, "Domination" },
			{ LocID.DOM_goal, "Reach # points" },
			{ LocID.DUEL_mode, "One-on-One Duel" },
			{ LocID.DUEL_goal, "First to # kills" },
			{ LocID.SR_mode, "Shield Rush" },
			{ LocID.SR_goal, "First to # kills" },
			{ LocID.CTN_mode, "Capture The Nuke" },
			{ LocID.CTN_goal, "First to # captures" },
		};

		private static readonly string Invalid = "INVALID";

		public string GetString(int stringID)
		{
			// Casting an int to an enum never throws, so an ID outside LocID simply misses the
			// table and returns Invalid.
			return _strings.ContainsKey((LocID)stringID) ? _strings[(LocID)stringID] : Invalid;
		}
	}
}
