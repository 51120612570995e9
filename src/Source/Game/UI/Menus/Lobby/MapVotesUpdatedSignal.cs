/*
 * Sealed signal type carrying an int array payload, with no members.
 */
using SBM.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class MapVotesUpdatedSignal : Signal<int[]> { }
}
