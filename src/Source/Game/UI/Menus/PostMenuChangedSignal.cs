/*
 * Signal type carrying MenuChangeData, separate from MenuChangedSignal.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Menus
{
    public sealed class PostMenuChangedSignal : Signal<MenuChangeData>
    {
    }
}
