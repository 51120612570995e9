/*
 * Platform bit flags 1, 2 and 4, so iOS | Android is 3; plus five internal settings tab kinds.
 */
using System;

namespace Source.Game.UI.Menus.Settings
{
	[Flags]
	public enum SupportedPlatform
	{
		iOS		= 1 << 0,
		Android = 1 << 1,
		Desktop = 1 << 2
	}

	enum SettingTabType
	{
		Gameplay,
		Controls,
		Audio,
		Stream,
		Account
	}
}
