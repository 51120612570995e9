/*
 * Button layouts a message box can show, and the parameterless callback a button invokes.
 */
namespace Source.Core.Overlays {
    
    public enum MessageBoxType {
        X,
        Confirm, // OK
        ConfirmCancel, //OK/Cancel
        ConfirmX, // OK/X
        ConfirmCancelX //OK/Cancel/X
    }

    public delegate void MessageCallbackHandler();
    
}
