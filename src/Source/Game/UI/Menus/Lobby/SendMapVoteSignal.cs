/*
 * Signal that carries the index of the map vote button that was pressed.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class SendMapVoteSignal : Signal<int> { }
}
