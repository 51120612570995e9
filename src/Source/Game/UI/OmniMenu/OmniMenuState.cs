namespace Source.Game.UI.OmniMenu
{
	/// <summary>
	/// Open shares Opened's value, so a switch cannot list both, and ToString may return either
	/// name.
	/// </summary>
	public enum OmniMenuState
	{
		OpenRequested,
		Opened,
		CloseRequested,
		Closed,

		// Names other copies of the client use for the same values.
		Open = Opened,
	}
	public enum OmniNav { GuidedPlay, Inbox, Friends }
}
