/*
 * Shows one reusable badge tile whose button forwards clicks to the owning badge view. Populate
 * records the badge ID and unlock state, then picks the sprite and tint. The owning view calls the
 * Set methods to toggle the selection glow, the equipped frame and a spinner. BadgeEntryFactory
 * creates the tiles from a prefab.
 */
using SBM.DependencyInjection.Factories;
using Source.Core.WebServices.Data;
using TMPro;
using Source.Game.Atlases;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;

namespace Source.Game.UI.Menus.Badges
{
    public class BadgeEntry : MonoPoolable
    {
        /// <summary>
        /// Unlock state from the last Populate, reported back on click so the view can decide
        /// whether to request equipping.
        /// </summary>
        private bool _isUnlocked;
        public int BadgeID { get; private set; }

        /// <summary>
        /// Set by the category view when the entry is spawned; OnClicked dereferences it.
        /// </summary>
        public BadgesView BadgesView { get; set; }
        
        [SerializeField]
        private PressedButton _button;
        
        [SerializeField]
        private Image _badgeImage;
        
        [SerializeField]
        private Image _glowImage;
        
        [SerializeField]
        private Image _equippedFrameImage;
        
        [SerializeField]
        private TextMeshProUGUI _equippedText;
        
        [SerializeField]
        private SpinnerTarget _spinnerTarget;

        [SerializeField]
        private GameObject _burst;
        
        protected override void Awake()
        {
            base.Awake();

            if (_button != null)
            {
                // The listener is added here and removed in OnDestroy, so it lives exactly as long
                // as the object.
                _button.onClick.AddListener(OnClicked);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_button != null)
            {
                _button.onClick.RemoveListener(OnClicked);
            }
        }

        public void Populate(IBadgeAtlas badgeAtlas, Badge badge, bool isUnlocked, Color lockedTintColor)
        {
            BadgeID = badge.ID;
            _isUnlocked = isUnlocked;

            // A locked mystery badge shows the placeholder sprite, so its real art stays hidden
            // until it is earned.
            if (badge.IsMystery && !_isUnlocked)
            {
                _badgeImage.sprite = badgeAtlas.GetSprite("BadgeMissing");
            }
            else
            {
                _badgeImage.sprite = badgeAtlas.GetSprite(badge.Asset);
            }

            // Unlocked badges draw untinted, and locked badges use the tint the caller supplies.
            _badgeImage.color = _isUnlocked ? Color.white : lockedTintColor;
        }

        public void SetGlow(bool isGlowActive)
        {
            _glowImage.enabled = isGlowActive;
            _burst.SetActive(isGlowActive);
        }

        public void SetEquipped(bool isEquipped)
        {
            _equippedFrameImage.enabled = isEquipped;
            _equippedText.enabled = isEquipped;
        }

        public void SetSpinner(Spinner spinner, bool isSpinnerActive)
        {
            spinner.SetIsSpinning(isSpinnerActive, _spinnerTarget);
        }

        /// <summary>
        /// Public so that BadgeCategoryView.Equip can trigger the same selection path as a button
        /// press.
        /// </summary>
        public void OnClicked()
        {
            BadgesView.SelectEntry(this, BadgeID, _isUnlocked);
        }
    }

    public sealed class BadgeEntryFactory : MonoFactory<BadgeEntry>
    {
        /// <summary>
        /// The pool starts with 10 instances unless a different size is passed.
        /// </summary>
        public BadgeEntryFactory(BadgeEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
