/*
 * Chat panel contract: toggles visibility and input, adds entries, returns a chat message string,
 * raises CloseButton, and forces layout rebuilds.
 */
namespace Source.Game.UI.Chat
{
    public interface IChatMenuView : IDisplayable
    {
        event UIPressedButtonHandler CloseButton;
        void ToggleVisibility(bool visible);
        void Add(ChatEntry entry);
        void ShowInput(bool show);
        string GetChatMessage();
        void ForceRebuildLayoutImmediate();
    }
}
