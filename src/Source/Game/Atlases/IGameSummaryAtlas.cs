/*
 * Marker interface for the game summary atlas; it declares no members.
 */
namespace Source.Game.Atlases
{
    public interface IGameSummaryAtlas
    {
    }
}
