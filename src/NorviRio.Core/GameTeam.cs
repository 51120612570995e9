using System;

namespace NorviRio.Core
{
	/// <summary>
	/// Teams of a match. A flag set: All covers the four playing teams (they fit in 4 bits on the wire).
	/// </summary>
	[Flags]
	public enum GameTeam
	{
		None = 0,
		Team1 = 1 << 0,
		Team2 = 1 << 1,
		Team3 = 1 << 2,
		Team4 = 1 << 3,
		All = Team1 | Team2 | Team3 | Team4,
		Spectator = 1 << 4,
		Unknown = 1 << 5,

		// Names other copies of the client use for the same teams.
		Alpha = Team1,
		Bravo = Team2,
		Blue = Team1,
		Team1UNSC = Team1,
		Team2Covenant = Team2,
		NotSet = None,
		Invalid = None,
		A = Team1,
		B = Team2,
		C = Team3,
		D = Team4,
	}
}
