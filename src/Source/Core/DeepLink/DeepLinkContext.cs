/*
 * Holds deep link state as plain mutable fields with no behavior; the screen and game targets stay
 * null until assigned.
 */
using Source.Game.UI.Menus;

namespace Source.Core.DeepLink
{
    /// <summary>
    /// Encapsulate state about deep link.
    /// </summary>
    public sealed class DeepLinkContext
    {
        public bool HasPendingDeeplink;
		public ScreenDeepLink ScreenDeepLink;
		public GameDeepLink GameDeepLink;
		public bool OpenRazerPopup;
	}

	public sealed class ScreenDeepLink
	{
		public ScreenId ID;
		public ScreenTransitionType TransitionType;
		/// <summary>
		/// Typed as object, so readers must cast it.
		/// </summary>
		public object Context;
	}

	public sealed class GameDeepLink
	{
		public string RoomCode;
	}
}
