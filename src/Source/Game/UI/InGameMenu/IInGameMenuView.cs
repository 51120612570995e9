/*
 * In-game menu view: initializable and displayable, raises chat, emoji and scoreboard button
 * events, and SetChat takes an enabled flag.
 */
using SBM.DependencyInjection;

namespace Source.Game.UI.InGameMenu
{
    public interface IInGameMenuView : IInitialize, IDisplayable
    {
        event UIPressedButtonHandler ChatButtonPressed;
        event UIPressedButtonHandler EmojiButtonPressed;
        event UIPressedButtonHandler ScoreboardButtonPressed;
        

        void SetChat(bool enabled);
    }
}
