/*
 * Declares an interface with no members, so implementing it requires nothing.
 */
namespace Source.Game.UI.Title {
    public interface IGameModeTitle {
    }
}
