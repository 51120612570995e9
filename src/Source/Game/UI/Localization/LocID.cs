namespace Source.Game.UI.Localization
{
	public enum LocID
	{
		//Teams
		TeamOne = 10,
		TeamTwo = 11,

		//Standings
		standing_winning = 101,
		standing_losing = 102,
		standing_tied = 103,
		standing_spectating = 104,

		//Deathmatch Mode
		DM_mode = 105,
		DM_goal = 106,

		//Team Deathmatch Mode
		TDM_mode = 107,
		TDM_goal = 108,

		//Capture The Flag Mode
		CTF_mode = 109,
		CTF_goal = 110,

		//Domination Mode
		DOM_mode = 111,
		DOM_goal = 112,

		//Duel Mode
		DUEL_mode = 113,
		DUEL_goal = 114,

		//Sumo Run Mode
		SR_mode = 115,
		SR_goal = 116,

		CTN_mode = 117,
		CTN_goal = 118,

		//Versus
		VS = 100,

		// Names other copies of the client use for the standings.
		WINNING = standing_winning,
		/// <summary>
		/// These aliases share values with the standing_ entries, so Enum.ToString on 101 to 103
		/// may return either name.
		/// </summary>
		LOSING = standing_losing,
		TIED = standing_tied,
	}
}
