/*
 * Signal type carrying MenuChangeData when the active menu changes.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Menus
{
    public sealed class MenuChangedSignal : Signal<MenuChangeData>
    {
    }
}
