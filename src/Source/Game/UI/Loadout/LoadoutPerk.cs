/*
 * Relays presses on a perk's button to listeners of PerkSelected. Awake calls the base, logs each
 * missing serialized reference and subscribes to the button's PointerDown event. OnDestroy removes
 * that subscription so a destroyed perk stays off the button's listener list. The handler copies
 * the event into a local before invoking it, so an unsubscribe between the null check and the call
 * cannot null it. The name and image are only checked here, and nothing in this class assigns
 * them.
 */
using SBM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Loadout
{
    public sealed class LoadoutPerk : SBMBehaviour
    {
        // Serialized field references
        [SerializeField] private TextMeshProUGUI _perkName;
        [SerializeField] private Image _perkImage;
        [SerializeField] private PressedButton _perkButton;

        /// <summary>
        /// Perk selected
        /// </summary>
        public event UIPressedButtonHandler PerkSelected;

        /// <inheritdoc cref="SBMBehaviour.Awake" />
        protected override void Awake()
        {
            base.Awake();
            
            if (_perkName == null)
            {
                LogError("Perk name reference not set! GameObject: {0}", name);
            }

            if (_perkImage == null)
            {
                LogError("Perk image reference not set! GameObject: {0}", name);
            }

            if (_perkButton != null)
            {
                _perkButton.PointerDown += OnPerkButtonPressed;
            }
            else
            {
                LogError("Perk button reference not set! GameObject: {0}", name);
            }
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_perkButton != null)
            {
                _perkButton.PointerDown -= OnPerkButtonPressed;
            }
        }

        private void OnPerkButtonPressed()
        {
            UIPressedButtonHandler handler = PerkSelected;
            handler?.Invoke();
        }
    }
}
