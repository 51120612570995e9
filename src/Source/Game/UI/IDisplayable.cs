/*
 * Visible is read-only; Display takes a show flag that defaults to true.
 */
namespace Source.Game.UI
{
    public interface IDisplayable
    {
        bool Visible { get; }
        void Display(bool show = true);
    }
}
