/*
 * Relays the animation clip's end event to the assigned TextPopup, if any.
 */
using UnityEngine;

public class TextPopupAnimationEvent : MonoBehaviour {
    [SerializeField]
    private TextPopup _popup;

    public void PopupAnimationComplete() {
        if (this._popup != null) {
            this._popup.EndPopupAnimation();
        }
    }
}
