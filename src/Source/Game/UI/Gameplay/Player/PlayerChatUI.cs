/*
 * Shows a player's chat message for a fixed time, with a typing placeholder in between. SetText
 * restarts a hide-timer coroutine on each message, and SetTypingEffect toggles the three-dot text.
 * Both share one text component, and _typingTextEnabled tracks the placeholder state.
 */
using Source.Core.Util;
using NorviRio.Core;
using System.Collections;
using System.Collections.Generic;
using SBM;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class PlayerChatUI : SBMBehaviour
    {
        private const string TypingText = "...";

        private bool _typingTextEnabled = false;
        private Coroutine _hideTextRoutine;

        [SerializeField] TMP_Text _text;
        [SerializeField] float _displayDuration = 4.0f;

        public void SetText(string text)
        {
            // Coroutines can only start on an active, enabled behaviour, so messages that arrive
            // while inactive are dropped.
            if (isActiveAndEnabled)
            {
                if (_hideTextRoutine != null)
                {
                    // Stopping the previous timer keeps it from hiding the new message early.
                    StopCoroutine(_hideTextRoutine);
                    _hideTextRoutine = null;
                }
                SetTypingEffect(false);

                if (_text != null)
                {
                    _text.enabled = true;
                    _text.text = text;

                    _hideTextRoutine = StartCoroutine(HideTextRoutine());
                }
            }
        }

        public void ClearChatUI()
        {
            if (_text != null)
            {
                _text.text = string.Empty;
            }
        }

        public void SetTypingEffect(bool enabled)
        {
            if (_text != null)
            {
                // Acts only when the state changes, so repeated calls with the same value leave
                // the text alone. The flag is still updated when _text is null.
                if (enabled && !_typingTextEnabled)
                {
                    _text.enabled = true;
                    _text.text = TypingText;
                }
                else if (!enabled && _typingTextEnabled)
                {
                    _text.enabled = false;
                }
            }

            _typingTextEnabled = enabled;
        }

        private IEnumerator HideTextRoutine()
        {
            // Hides the component but keeps the text, which ClearChatUI empties.
            yield return new WaitForSeconds(_displayDuration);

            if(_text != null)
            {
                _text.enabled = false;
            }
        }
    }
}
