/*
 * Show and Hide each take a tween flag; Reset takes nothing.
 */
namespace Source.Game.UI.PlayerHealth
{
    public interface IPlayerHealthDisplay
    {
        void Show(bool tweens);
        void Hide(bool tween);

        void Reset();
    }
}
