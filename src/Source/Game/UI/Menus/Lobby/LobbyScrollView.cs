/*
 * Lobby-specific selection scroll view of LobbyNavigationButton items, with no added behaviour.
 */
using Source.Core.UI;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbyScrollView : SelectionScrollView<LobbyNavigationButton>
    {

    }
}
