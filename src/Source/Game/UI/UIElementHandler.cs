/*
 * Generic delegate taking one T; IPlayView.PlaylistSelected uses it with T as Playlist.
 */
namespace Source.Game.UI
{
    public delegate void UIElementHandler<T>(T element);
}
