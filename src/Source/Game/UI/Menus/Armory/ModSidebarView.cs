/*
 * Shows one weapon mod in a sidebar. SetWeapon pushes a single Weapon into the card, the stats
 * panel and two description texts. The other setters forward equip, collectable, level-requirement
 * and disabled states to one CraftingEquipButton. That button's PointerDown is subscribed in Awake
 * and removed in OnDestroy, and each press is re-raised as the argument-free EquipSelected event,
 * so a listener has to know for itself which weapon the sidebar is showing.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class ModSidebarView : SBMBehaviour
    {
        /// <summary>
        /// Carries no arguments; the subscriber decides which mod is being equipped.
        /// </summary>
        public delegate void ModEquipHandler();
        public event ModEquipHandler EquipSelected;

        [SerializeField]
        private WeaponCard _cardView;
        [SerializeField]
        private WeaponStatsView _statsView;
        [SerializeField]
        private TMP_Text _shortDescriptionText;
        [SerializeField]
        private TMP_Text _longDescriptionText;
        [SerializeField]
        private TMP_Text _weaponNotOwnedText;
        [SerializeField]
        private CraftingEquipButton _equipButton;
        [SerializeField]
        private GameObject _infoSection;

        [Inject]
        private CustomColors CustomColors { get; set; }

        /// <summary>
        /// Missing references are only logged here. Later setters test for null themselves and skip
        /// the parts that are unset.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_cardView == null)
            {
                LogError("_cardView is null");
            }

            if (_statsView == null)
            {
                LogError("_statsView is null");
            }

            if (_shortDescriptionText == null)
            {
                LogError("_shortDescriptionText is null");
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

        /// <summary>
        /// Removes the same handler Awake added, so the button no longer calls into this destroyed
        /// view.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_equipButton != null)
            {
                _equipButton.PointerDown -= OnEquipSelected;
            }
        }

        /// <summary>
        /// The card and the stats panel take the whole weapon. Both description texts are written
        /// only when weapon.WeaponType is set, because the long text is read from the type's
        /// Description.
        /// </summary>
        public void SetWeapon(Weapon weapon)
        {
            if (_cardView != null)
            {
                _cardView.SetWeapon(weapon);
            }
            
            if (_statsView != null)
            {
                _statsView.SetWeapon(weapon, true);
            }

            if (_shortDescriptionText != null && weapon.WeaponType != null)
            {
                _shortDescriptionText.text = weapon.Description;

                // The short description is recoloured with ModName from the palette chosen by
                // weapon.RarityID. When no palette is returned, the text keeps whatever colour it
                // had before.
                WeaponCardPalette palette = WeaponUtils.RarityToColorPalette(CustomColors, _logger, weapon.RarityID);
                if (palette != null)
                {
                    _shortDescriptionText.color = palette.ModName;
                }
            }

            if (_longDescriptionText != null && weapon.WeaponType != null)
            {
                _longDescriptionText.text = weapon.WeaponType.Description;
            }
        }

        /// <summary>
        /// Switches between two layouts: owned shows the info section and both descriptions and
        /// hides the not-owned text, not owned does the reverse. The card tint follows the same
        /// flag.
        /// </summary>
        public void SetWeaponOwnedState(bool owned)
        {
            _cardView.SetCardTint(owned);
            _infoSection.SetActive(owned);
            _longDescriptionText.enabled = owned;
            _shortDescriptionText.enabled = owned;
            _weaponNotOwnedText.enabled = !owned;
        }

        public void SetEquipped(bool equipped)
        {
            if (_equipButton != null)
            {
                _equipButton.SetEquipped(equipped);
            }
        }

        public void ToggleEquipButtonState(bool enable)
        {
            if(_equipButton != null)
            {
                _equipButton.ToggleEquipButtonState(enable);
            }
        }

        public void SetCollectable()
        {
            if(_equipButton != null)
            {
                _equipButton.SetCollectable();
            }
        }

        /// <summary>
        /// Only the stats sliders respond to this flag; nothing else in the sidebar changes.
        /// </summary>
        public void Display(bool display)
        {
            if (_statsView != null)
            {
                _statsView.TweenSliders(display);
            }
        }

        public void SetLevelRequired(int level)
        {
            if (_equipButton != null)
            {
                _equipButton.SetLevelRequired(level);
            }
        }

        /// <summary>
        /// Puts the equip button into its disabled state.
        /// </summary>
        internal void SetNotEquippable()
        {
            if (_equipButton != null)
            {
                _equipButton.SetDisabledState();
            }
        }

        /// <summary>
        /// Relays the button press to EquipSelected listeners.
        /// </summary>
        private void OnEquipSelected()
        {
            EquipSelected?.Invoke();
        }
    }
}
