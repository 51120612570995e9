/*
 * Captures the next keyboard key, mouse button or scroll movement and hands it to a
 * caller-supplied callback as a Key. ListenForInput stores the callback, resets the prompt text
 * and shows the object. While the object is active, Tick checks the input each call and either
 * invokes the callback and hides, cancels on Return, or shows an unsupported-key message and keeps
 * waiting. The whitelist of accepted keys is built once in Awake.
 */
using SBM;
using SBM.Tickers;
using Source.Game.InputDevices;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class KeyBinderPrompt : SBMBehaviour, ITickable
    {
        private const int MaxMouseButtons = 6;
        /// <summary>
        /// Added to Alpha0 through Alpha9 it gives Keypad0 through Keypad9, since Unity numbers
        /// them 48–57 and 256–265 (48 + 208 = 256), so both digit rows are accepted.
        /// </summary>
        private const int NumericKeyCodeOffset = 208;

        [SerializeField]
        private TextMeshProUGUI _bindCommandText;

        [SerializeField]
        private TextMeshProUGUI _statusText;

        [SerializeField]
        private Color _normalColor;

        [SerializeField]
        private Color _invalidKeyColor;

        private GameObject _gameObject;

        /// <summary>
        /// Replaced on each ListenForInput call, so only the latest caller is notified.
        /// </summary>
        private UIElementHandler<Key> _keyPressedCallback;

        private List<KeyCode> _supportedKeys;
        private int _supportedKeysCount;

        private static readonly string UnsupportedKeyFormat = "'{0}' is not a supported key, please try again.";
        private static readonly string PickKeyText = "Press any key now or 'Return' to cancel";

        protected override void Awake()
        {
            base.Awake();
            _gameObject = gameObject;
            _supportedKeys = new List<KeyCode>();
            // Starts hidden; Tick does nothing until ListenForInput activates it.
            _gameObject.SetActive(false);

            for (KeyCode i = KeyCode.A; i <= KeyCode.Z; i++)
            {
                _supportedKeys.Add(i);
            }

            for(KeyCode i = KeyCode.Alpha0; i <= KeyCode.Alpha9; i++)
            {
                _supportedKeys.Add(i);
                _supportedKeys.Add(i + NumericKeyCodeOffset);
            }

            _supportedKeys.Add(KeyCode.LeftShift);
            _supportedKeys.Add(KeyCode.LeftControl);
            _supportedKeys.Add(KeyCode.LeftAlt);
            _supportedKeys.Add(KeyCode.RightShift);
            _supportedKeys.Add(KeyCode.RightControl);
            _supportedKeys.Add(KeyCode.RightAlt);
            _supportedKeys.Add(KeyCode.Space);
            _supportedKeys.Add(KeyCode.Escape);
            _supportedKeys.Add(KeyCode.UpArrow);
            _supportedKeys.Add(KeyCode.LeftArrow);
            _supportedKeys.Add(KeyCode.RightArrow);
            _supportedKeys.Add(KeyCode.DownArrow);
            _supportedKeys.Add(KeyCode.Mouse0);
            _supportedKeys.Add(KeyCode.Mouse1);
            _supportedKeys.Add(KeyCode.Mouse2);
            _supportedKeys.Add(KeyCode.Mouse3);
            _supportedKeys.Add(KeyCode.Mouse4);
            _supportedKeys.Add(KeyCode.Mouse5);
            _supportedKeys.Add(KeyCode.Mouse6);

            _supportedKeysCount = _supportedKeys.Count;
        }

        public void Tick()
        {
            if (_gameObject != null && _gameObject.activeInHierarchy)
            {
                if (Input.anyKeyDown)
                {
                    KeyCode keyCode = KeyCode.None;
                    // The scan stops at the first match, so list order decides which key wins when
                    // several go down in the same frame.
                    for(int i = 0; i < _supportedKeysCount; i++)
                    {
                        KeyCode index = _supportedKeys[i];
                        if (Input.GetKeyDown(index))
                        {
                            keyCode = index;
                            break;
                        }
                    }

                    if (keyCode != KeyCode.None)
                    {
                        Key key = new Key(keyCode);
                        _keyPressedCallback?.Invoke(key);
                        _gameObject.SetActive(false);
                    }
                    else
                    {
                        KeyCode invalidKey;
                        // Return is not whitelisted, so it reaches this scan; if no pressed code
                        // from Backspace up to Mouse5 is found, the loop ends with invalidKey
                        // equal to Mouse6.
                        for (invalidKey = KeyCode.Backspace; invalidKey < KeyCode.Mouse6; invalidKey++)
                        {
                            if (Input.GetKeyDown(invalidKey))
                            {
                                break;
                            }
                        }

                        // Return cancels: the prompt hides without invoking the callback.
                        if (invalidKey == KeyCode.Return)
                        {
                            _gameObject.SetActive(false);
                        }
                        else
                        {
                            // The prompt stays open so the next press is checked again; pressing
                            // Tab, for example, shows "'Tab' is not a supported key, please try
                            // again." in the invalid color.
                            _statusText.text = string.Format(UnsupportedKeyFormat, invalidKey);
                            _statusText.color = _invalidKeyColor;
                        }
                    }
                }
                else if(Input.GetAxis(Key.MouseScroll) != 0)
                {
                    float axis = Input.GetAxis(Key.MouseScroll);
                    Key key = new Key(true, axis > 0);
                    _keyPressedCallback?.Invoke(key);
                    _gameObject.SetActive(false);
                }
            }
        }

        public void ListenForInput(string actionName, UIElementHandler<Key> keyCallback)
        {
            _keyPressedCallback = keyCallback;
            // Resetting the status text and color clears any earlier unsupported-key message
            // before the prompt is shown again.
            _bindCommandText.text = actionName;
            _statusText.text = PickKeyText;
            _statusText.color = _normalColor;
            _gameObject.SetActive(true);
        }
    }
}
