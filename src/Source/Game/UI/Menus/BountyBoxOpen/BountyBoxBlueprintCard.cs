/*
 * Shows progress on a blueprint reward, with one Populate overload for a weapon type and one for a
 * perk. Each overload writes a name and variant label, then sets the slider to the collected
 * fraction and the text to a count such as "6 OF 30 BLUEPRINTS". Every UI reference is checked
 * before use, so a missing one only skips that part.
 */
using SBM;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxBlueprintCard : SBMBehaviour
    {
        private const string PrimaryVariant = "PRIMARY BLUEPRINT";
        private const string SecondaryVariant = "SECONDARY BLUEPRINT";
        /// <summary>
        /// Placeholder {0} is the collected count and {1} is the needed count.
        /// </summary>
        private const string BlueprintsText = "{0} OF {1} BLUEPRINTS"; // EX 6/30 BLUEPRINTS
        private const string Perk = "Perk";
        
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private TMP_Text _weaponTypeText;

        [SerializeField]
        private TMP_Text _variantText;

        [SerializeField]
        private Slider _blueprintSlider;

        [SerializeField]
        private TMP_Text _blueprintCollectedText;

        public Animator Animator => _animator;

        protected override void Awake()
        {
            base.Awake();

            if (_animator == null)
            {
                LogError($"{nameof(_animator)} is null!");
            }

            if (_weaponTypeText == null)
            {
                LogError($"{nameof(_weaponTypeText)} is null!");
            }
            if (_variantText == null)
            {
                LogError($"{nameof(_variantText)} is null!");
            }
        }

        public void Populate(WeaponType weaponType, int blueprintsCollected, int blueprintsNeeded)
        {
            // With a null weapon type the name and variant labels keep their old text, but the
            // progress is still updated.
            if (weaponType != null)
            {
                if (_weaponTypeText != null)
                {
                    _weaponTypeText.text = weaponType.Name;
                }

                if (_variantText != null)
                {
                    // The variant label depends only on the weapon type's IsPrimary flag.
                    _variantText.text = weaponType.IsPrimary ? PrimaryVariant : SecondaryVariant;
                }
            }

            if (_blueprintSlider != null)
            {
                // Both counts are cast to float before dividing, so 6 of 30 gives 0.2 instead of
                // integer division's 0. With zero needed, the float division does not throw.
                _blueprintSlider.value = (float)blueprintsCollected / (float)blueprintsNeeded;
            }

            // This uses Unity's object-to-bool conversion, which also treats a destroyed text
            // object as missing.
            if (_blueprintCollectedText)
            {
                _blueprintCollectedText.text = string.Format(BlueprintsText, blueprintsCollected, blueprintsNeeded);
            }
        }

        public void Populate(Perk perk, int blueprintsCollected, int blueprintsNeeded)
        {
            if (perk != null)
            {
                if (_weaponTypeText != null)
                {
                    _weaponTypeText.text = perk.Name;
                }

                if (_variantText != null)
                {
                    // Perks always get the fixed "Perk" label instead of a primary or secondary
                    // variant.
                    _variantText.text = Perk;
                }
            }

            if (_blueprintSlider != null)
            {
                _blueprintSlider.value = (float)blueprintsCollected / (float)blueprintsNeeded;
            }

            if (_blueprintCollectedText)
            {
                _blueprintCollectedText.text = string.Format(BlueprintsText, blueprintsCollected, blueprintsNeeded);
            }
        }
    }
}
