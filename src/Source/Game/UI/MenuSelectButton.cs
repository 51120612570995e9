/*
 * Recolours a menu button's glow, background, stroke and label from a ButtonState, either one
 * supplied by the caller or the disabled colours held in the serialized CustomColors asset, and
 * sets whether the button is interactable to match.
 */
using Source.Core.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public class MenuSelectButton : PressedButton
    {
        [SerializeField] private Image _glowImage;
        [SerializeField] private Image _background;
        [SerializeField] private Image _stroke;
        [SerializeField] protected TextMeshProUGUI _text;
        [SerializeField] protected CustomColors _customColors;

        protected override void Awake()
        {
            base.Awake();

            // Only the glow, text and colours references are reported when missing; background and
            // stroke are optional, and every colour setter below skips whichever image is absent.
            if (_glowImage == null)
            {
                Debug.LogErrorFormat("Glow image reference not set! GameObject: {0}", name);
            }

            if (_text == null)
            {
                Debug.LogErrorFormat("Text reference not set! GameObject: {0}", name);
            }

            if (_customColors == null)
            {
                Debug.LogErrorFormat("Custom colours reference not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Re-enables interaction and applies the caller's colours, so the caller decides which
        /// colour set the button shows.
        /// </summary>
        public void SetNormalState(ButtonState buttonState)
        {
            interactable = true;
            if (_glowImage != null)
            {
                _glowImage.color = buttonState.Glow;
            }

            if (_background != null)
            {
                _background.color = buttonState.Background;
            }

            if (_text != null)
            {
                _text.color = buttonState.Text;
            }

            if (_stroke != null)
            {
                _stroke.color = buttonState.Stroke;
            }
        }

        public void SetDisabledState()
        {
            interactable = false;
            // Unlike SetNormalState, the colours come from the serialized CustomColors rather than
            // from the caller, so _customColors must be assigned before this is called.
            var buttonState = _customColors.DisabledState;

            if (_glowImage != null)
            {
                _glowImage.color = buttonState.Glow;
            }

            if (_background != null)
            {
                _background.color = buttonState.Background;
            }

            if (_text != null)
            {
                _text.color = buttonState.Text;
            }

            if (_stroke != null)
            {
                _stroke.color = buttonState.Stroke;
            }
        }
    }
}
