namespace Source.Game.UI.OmniMenu
{
	public enum OmniMenuState
	{
		OpenRequested,
		Opened,
		CloseRequested,
		Closed
	}
	public enum OmniNav { GuidedPlay, Inbox, Friends }
}
