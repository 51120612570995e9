/*
 * Shows one control binding as either a text label or an icon and raises EditKey when its button
 * is clicked. ConfigureKey chooses the display from the Key's keycode and scroll-wheel flag, and
 * HumanReadableKey turns keyboard codes into short labels.
 */
using SBM;
using Source.Game.InputDevices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class KeyBinder : SBMBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private TextMeshProUGUI _boundButtonText;

        [SerializeField]
        private Image _boundButtonImage;

        [SerializeField]
        private SpriteAtlas _uiMain;
        

        /// <summary>
        /// Raised with no arguments on each button click; the subscriber decides which action is
        /// being rebound.
        /// </summary>
        public event GenericHandler EditKey;

        protected override void Awake()
        {
            base.Awake();
            // Removed again in OnDestroy, so the button holds no listener pointing at a destroyed
            // binder.
            _button.onClick.AddListener(OnBindingButton);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _button.onClick.RemoveListener(OnBindingButton);
        }

        public void ConfigureKey(Key key)
        {
            KeyCode keyCode = key.Button;
            bool isMouseScrollWheel = key.MouseScrollWheel;
            // In Unity's KeyCode numbering every code below Mouse0 is a keyboard key, so those get
            // a text label unless the key is a scroll binding; mouse buttons, scroll bindings and
            // higher codes switch to the image.
            if (keyCode < KeyCode.Mouse0 && !isMouseScrollWheel)
            {
                _boundButtonText.enabled = true;
                _boundButtonText.text = HumanReadableKey(keyCode);
                _boundButtonImage.enabled = false;
            }
            else
            {
                _boundButtonImage.enabled = true;
                _boundButtonText.enabled = false;
                if (keyCode >= KeyCode.UpArrow && keyCode <= KeyCode.LeftArrow)
                {
                    _boundButtonImage.sprite = UISpriteHelper.GetArrowIcon(_uiMain, keyCode);
                }
                else if (keyCode >= KeyCode.Mouse0 && keyCode <= KeyCode.Mouse6)
                {
                    _boundButtonImage.sprite = UISpriteHelper.GetMouseButtonIcon(_uiMain, keyCode);
                }
                else if (isMouseScrollWheel)
                {
                    // Reached only when the keycode falls in neither range above;
                    // MouseScrollUpDirection picks the up or down axis icon.
                    _boundButtonImage.sprite = UISpriteHelper.GetMouseAxisIcon(_uiMain, key.MouseScrollUpDirection);
                }
            }
        }

        /// <summary>
        /// Modifier keys get spaced names; other codes use the enum name with "Alpha" removed
        /// (Alpha7 becomes "7") or "Keypad" replaced by "Num" (Keypad3 becomes "Num3", KeypadEnter
        /// becomes "NumEnter").
        /// </summary>
        private string HumanReadableKey(KeyCode code)
        {
            string text = string.Empty;
            switch (code)
            {
                case KeyCode.LeftShift:
                    text = "Left Shift";
                    break;
                case KeyCode.LeftAlt:
                    text = "Left Alt";
                    break;
                case KeyCode.LeftControl:
                    text = "Left Control";
                    break;
                case KeyCode.RightShift:
                    text = "Right Shift";
                    break;
                case KeyCode.RightAlt:
                    text = "Right Alt";
                    break;
                case KeyCode.RightControl:
                    text = "Right Control";
                    break;
                default:
                    text = code.ToString();
                    if (text.Contains("Alpha"))
                    {
                        text = text.Replace("Alpha", string.Empty);
                    }
                    else if(text.Contains("Keypad"))
                    {
                        text = text.Replace("Keypad","Num");
                    }
                    break;
            }

            return text;
        }

        private void OnBindingButton()
        {
            EditKey?.Invoke();
        }
    }
}
