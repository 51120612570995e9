/*
 * Sidebar that shows one perk's card and long description and re-raises its equip button press as
 * an argument-free EquipSelected event. Missing references are logged in Awake. The button handler
 * is added in Awake and removed in OnDestroy.
 */
using SBM;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class PerkSidebarView : SBMBehaviour
    {
        public delegate void PerkEquipHandler();
        public event PerkEquipHandler EquipSelected;

        [SerializeField]
        private CardView _cardView;
        [SerializeField]
        private TMP_Text _longDescriptionText;
        [SerializeField]
        private PressedButton _equipButton;

        protected override void Awake()
        {
            base.Awake();

            if (_cardView == null)
            {
                LogError("_cardView is null");
            }

            if (_longDescriptionText == null)
            {
                LogError("_longDescriptionText is null");
            }

            if (_equipButton != null)
            {
                _equipButton.PointerDown += OnEquipSelected;
            }
            else
            {
                LogError("_equipButton not set! GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_equipButton != null)
            {
                _equipButton.PointerDown -= OnEquipSelected;
            }
        }

        /// <summary>
        /// The card gets the whole perk; the text shows perk.Description. Either part is skipped
        /// when its reference is unset.
        /// </summary>
        public void SetPerk(Perk perk)
        {
            if (_cardView != null)
            {
                _cardView.SetPerk(perk);
            }

            if (_longDescriptionText != null)
            {
                _longDescriptionText.text = perk.Description;
            }
        }

        /// <summary>
        /// Relays the press without saying which perk; the listener has to track that itself.
        /// </summary>
        private void OnEquipSelected()
        {
            EquipSelected?.Invoke();
        }
    }
}
