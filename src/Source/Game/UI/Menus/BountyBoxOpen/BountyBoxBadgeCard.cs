/*
 * Shows a badge reward card. Populate sets the sprite, passes the rarity to the animator as a
 * zero-based float, and writes a rarity label and the badge name. Awake logs each missing
 * serialized reference by field name but still lets the card run.
 */
using SBM;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxBadgeCard : SBMBehaviour
    {
        private static readonly int RarityParam = Animator.StringToHash("Rarity");

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private Image _image;
        
        [SerializeField]
        private TMP_Text _rarityText;
        
        [SerializeField]
        private TMP_Text _nameText;
        
        [SerializeField]
        private TMP_Text _countText;

        public Animator Animator => _animator;

        protected override void Awake()
        {
            base.Awake();

            if (_animator == null)
                LogError($"{nameof(_animator)} is null!");
            if (_image == null)
                LogError($"{nameof(_image)} is null!");
            if (_rarityText == null)
                LogError($"{nameof(_rarityText)} is null!");
            if (_nameText == null)
                LogError($"{nameof(_nameText)} is null!");
            if (_countText == null)
                LogError($"{nameof(_countText)} is null!");
        }

        public void Populate(Badge badge, Sprite sprite, BountyRarity rarity)
        {
            // A null sprite leaves the previous image in place.
            if (sprite != null)
            {
                _image.sprite = sprite;
            }
            if (_animator != null)
            {
                // The animator receives the enum's numeric value minus one.
                _animator.SetFloat(RarityParam, (float)rarity - 1f);
            }

            _rarityText.text = ToRarityDisplayString(rarity);
            _nameText.text = badge.Name;
        }

        /// <summary>
        /// Maps the four supported rarities to display labels. Any other value produces empty text
        /// and logs the unsupported value.
        /// </summary>
        private string ToRarityDisplayString(BountyRarity rarity)
        {
            string result;
            switch (rarity)
            {
                case BountyRarity.Common:
                    result = "Common Badge";
                    break;
                case BountyRarity.Rare:
                    result = "Rare Badge";
                    break;
                case BountyRarity.Epic:
                    result = "Epic Badge";
                    break;
                case BountyRarity.Legendary:
                    result = "Legendary Badge";
                    break;
                default:
                    result = string.Empty;
                    LogError("Unsupported rarity id:" + rarity);
                    break;
            }

            return result;
        }
    }
}
