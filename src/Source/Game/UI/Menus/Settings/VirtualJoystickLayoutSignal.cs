/*
 * Declares a signal type whose events carry one bool value.
 */
#nullable disable

using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.Settings
{
	public class VirtualJoystickLayoutSignal : Signal<bool> { }
}
