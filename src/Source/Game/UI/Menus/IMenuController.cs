using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus
{
	public enum ScreenTransitionType
	{
		Push,			// Goes forward in the nav stack
		Pop,			// Goes backward in the nav stack
		Scroll,			// Goes left or right, doesn't touch the navstack
	}

	/// <summary>
	/// Values are explicit integers. Renumbering one changes what any serialized field holding it
	/// stands for.
	/// </summary>
	public enum ScreenId
	{
		Back = 0, Home = 1, Armory = 2, Store = 3, Clan = 4, Profile = 5,
		Lobby = 6, WeaponSelection = 7, ModSelection = 8, PerkSelection = 9, FlightSuitSelection = 10, EndRoundRewards = 11, BountyBoxOpen = 12,
		CustomGames = 13, BlueprintComplete = 14, Leaderboard = 15, SeasonStart = 16, SeasonResults = 17, Settings = 18,
		Medals = 19, Badges = 20, Challenges = 21,

		ClanSearch = 22, ClanEdit = 23, ClanTagEdit = 24,
		ClanNameChange = 25, ClanRoster = 26,

		// No screen: names other copies of the client use.
		None = -1,
		Invalid = None,
	}
	/// <summary>
	/// Center and StageCenter share InView's value, so a switch cannot have separate cases for
	/// them.
	/// </summary>
	public enum ScreenPlacement { InView, Above, Right, Below, Left, Center = InView, StageCenter = InView }

	public struct MenuChangeData
	{
		public ScreenId OldScreen;
		public ScreenId NewScreen;
		public ScreenPlacement FromPlacement;
		public bool Animate;
		public object Context;
		public int StackCount;
	}
}
