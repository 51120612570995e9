/*
 * Shows a badge image whose animator takes a Rarity float. Awake logs any missing reference, and
 * Populate sets the sprite and the rarity, skipping whichever part has no reference.
 */
using SBM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxBadge : SBMBehaviour
    {
        private static readonly int RarityParam = Animator.StringToHash("Rarity");

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private Image _image;

        public Animator Animator => _animator;

        protected override void Awake()
        {
            base.Awake();

            if (_animator == null)
            {
                LogError($"_animator is null!");
            }

            if (_image == null)
            {
                LogError($"_image is null!");
            }
        }

        public void Populate(Sprite sprite, int rarityID)
        {
            if (_image != null)
            {
                _image.sprite = sprite;
            }

            if (_animator != null)
            {
                // The rarity is shifted to start at zero, so rarity ID 1 becomes 0 and 4 becomes
                // 3.
                _animator.SetFloat(RarityParam, rarityID - 1f);
            }
        }
    }
}
