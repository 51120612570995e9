/*
 * Contract for a message overlay: Show opens it with text, a button layout and optional confirm
 * and cancel callbacks, Close hides it, and Visible reports whether it is showing.
 */
using Source.Core.WebServices.Responses;

namespace Source.Core.Overlays {
    public interface IMessageBox {
        bool Visible { get; }
        
        void Show(string title, string message, MessageBoxType type = MessageBoxType.Confirm, 
            string confirmText = "CONFIRM", string cancelText = "CANCEL", MessageCallbackHandler confirmCallback = null, 
            MessageCallbackHandler cancelCallback = null);

        void ShowServerError(Response response);

        void Close();

        void UpdateDescription(string description);
    }
}
