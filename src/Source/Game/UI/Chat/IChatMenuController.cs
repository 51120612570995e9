/*
 * Chat menu contract: show and hide, disposal, opened and closed events, and a settable AllowChat
 * flag.
 */
using System;

namespace Source.Game.UI.Chat
{
    public interface IChatMenuController : IDisplayable, IDisposable
    {
        event UIPressedButtonHandler MenuOpened;
        event UIPressedButtonHandler MenuClosed;
        bool AllowChat {get; set;}
    }
}
