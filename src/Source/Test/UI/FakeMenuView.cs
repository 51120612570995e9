/*
 * Sealed MenuView subclass that adds nothing and behaves exactly like MenuView.
 */
using Source.Game.UI.Menus;

namespace Source.Test.UI
{
    public sealed class FakeMenuView : MenuView
    {
    }
}
