/*
 * Shows the popup that reports a finished key rebind. ShowMessage picks the confirm or error image
 * depending on whether another action lost the key, and writes the sentence. A keyboard key is
 * named inside the text. Other inputs leave the sentence open and show an icon from the sprite
 * atlas after it. It then fires the Open animator trigger to play the popup.
 */
using SBM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class KeyBindMessage : SBMBehaviour
    {
        [SerializeField] private TextMeshProUGUI _errorImage = default;

        [SerializeField] private Image _confirmImage = default;

        [SerializeField] private TextMeshProUGUI _messageText = default;
        
        [SerializeField] private Image _mouseButton = default;
        
        [SerializeField] private SpriteAtlas _uiMain = default;

        [SerializeField] private Animator _animator = default;

        /// <summary>
        /// Hashed once so each ShowMessage call sets the trigger by int instead of hashing the
        /// string again.
        /// </summary>
        private static readonly int OpenHash = Animator.StringToHash("Open");

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// maped is true when the key was taken from oldAction. For example, maped true, newKey
        /// Space and oldAction "DODGE" show the error image and the text "DODGE is no longer bound
        /// to 'Space'".
        /// </summary>
        internal void ShowMessage(bool maped, string actionName, Source.Game.InputDevices.Key newKey, string oldAction = "")
        {
            _errorImage.enabled = maped;
            _confirmImage.enabled = !maped;
            // KeyCode values before Mouse0 are keyboard keys, so their name fits in the sentence;
            // anything else, such as a mouse button or the scroll wheel, is shown as an icon after
            // the sentence.
            if (newKey.Button < KeyCode.Mouse0 && !newKey.MouseScrollWheel)
            {
                if (!maped)
                {
                    _messageText.text = $"{actionName} has been bound to '{newKey.Button}'";
                }
                else
                {
                    _messageText.text = $"{oldAction} is no longer bound to '{newKey.Button}'";
                }

                _mouseButton.enabled = false;
            }
            else
            {
                if (!maped)
                {
                    _messageText.text = $"{actionName} has been bound to";
                }
                else
                {
                    _messageText.text = $"{oldAction} is no longer bound to";
                }

                _mouseButton.enabled = true;

                if (newKey.Button >= KeyCode.Mouse0 && newKey.Button <= KeyCode.Mouse6)
                {
                    _mouseButton.sprite = UISpriteHelper.GetMouseButtonIcon(_uiMain, newKey.Button);
                }
                else if (newKey.MouseScrollWheel)
                {
                    _mouseButton.sprite = UISpriteHelper.GetMouseAxisIcon(_uiMain, newKey.MouseScrollUpDirection);
                }   
                else
                {
                    _mouseButton.sprite = UISpriteHelper.GetMouseAxisIcon(_uiMain, newKey.MouseScrollUpDirection);
                }                
            }

            _animator.SetTrigger(OpenHash);
        }
    }
}
