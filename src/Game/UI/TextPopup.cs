/*
 * Poolable popup that shows a line of text and plays a triggered Animator clip. An animation event
 * calls EndPopupAnimation when the clip ends, which raises AnimationComplete and then marks the
 * popup finished; PlayAnimation clears that flag again.
 */
using TMPro;
using SBM.DependencyInjection.Factories;
using UnityEngine;

public delegate void AnimationCompleteEvent(TextPopup popup);

public class TextPopup : MonoPoolable {
    public event AnimationCompleteEvent AnimationComplete;

    private bool _isFinishedPlaying;

    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private TextMeshProUGUI _text;

    public bool IsFinishedPlaying {
        get { return _isFinishedPlaying; }
    }

    public void PlayAnimation() {
        if (this._animator != null) {
            this._isFinishedPlaying = false;
            this._animator.SetTrigger("Popup");
        }
    }

    public void SetText(string text) {
        if (this._text != null) {
            this._text.text = text;
        }
    }

    public void EndPopupAnimation() {
        // Handlers run before the finished flag is set, so a handler that despawns the popup still
        // sees IsFinishedPlaying as false.
        this.AnimationComplete?.Invoke(this);

        this._isFinishedPlaying = true;
    }
}
