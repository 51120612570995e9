/*
 * Shows the killer card. It fades in by reactivating its canvas object and tweening alpha, and it
 * hides at once by stopping the fade, deactivating the object and clearing the weapon image. A
 * visibility flag makes repeated Display calls with the same value do nothing. OnDisable resets
 * that flag so the next show is not skipped. SetCard fills the badge, level, name, clan tag and
 * weapon card, skipping any field that is not hooked up.
 */
using Source.Core.Audio;
using Source.Core.Tweens;
using Source.Game.Atlases;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Menus.Clan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Overlay
{
    public sealed class PlayerCardView : AnimateUIElement, IDisplayable
    {
        /// <summary>
        /// Fade-in length in seconds, used with cubic-out easing.
        /// </summary>
        private const float  TweenTime = 0.333f;
        
        /// <summary>
        /// The last requested visibility. Display acts only when the request differs from it.
        /// </summary>
        private bool            _visible;

        [SerializeField] private WeaponCard _weaponCardView;

        [Header("Header")]
        [SerializeField] private Image          _badge;
        [SerializeField] private TextMeshProUGUI    _levelText;
        [SerializeField] private ClanTag        _clanTag;
        [SerializeField] private TextMeshProUGUI    _name;

        protected override void Awake()
        {
            base.Awake();

            if (_badge == null)
                LogError("Avatar image has not been hooked up in the inspector!");
            if (_name == null)
                LogError("Name text has not been hooked up in the inspector!");
            if (_weaponCardView == null)
                LogError("Weapon Card View has not been hooked up in the editor!");

            // The card starts hidden: its canvas object is off until the first Display(true).
            if (_canvasGroup != null)
                _canvasGroup.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears the flag so a Display(true) after re-enabling is not treated as a repeat.
        /// </summary>
        private void OnDisable()
        {
            _visible = false;
            Hide();
        }

        public void Display(bool show = true)
        {
            if (_visible != show)
            {
                _visible = show;

                if (show)
                {
                    // Hide deactivates this object, so showing must switch it back on before
                    // fading.
                    if (_canvasGroup != null && !_canvasGroup.gameObject.activeSelf)
                        _canvasGroup.gameObject.SetActive(true);

                    // Fades from fully transparent to opaque over TweenTime.
                    Alpha(0, 1, TweenTime, EasingTypes.CubicOut);
                }
                else
                {
                    Hide();
                }
            }
        }

        public void SetCard(ClanAtlas clanAtlas, CustomColors customColors, Sprite badge, string level, string name, Weapon weapon,
            string clanTag, int clanSymbol, int clanPrimaryColor, int clanSecondaryColor)
        {
            // A null badge leaves the previous sprite in place.
            if (badge != null)
            {
                _badge.sprite = badge;
            }

            if (_levelText != null)
            {
                _levelText.text = level;
            }
            
            if (_weaponCardView != null)
            {
                _weaponCardView.Display(true);
                // the character may have never registered weapon firing to inventory data.
                if (weapon.RarityID >= 0)
                {
                    _weaponCardView.SetWeapon(weapon);
                }
            }
            if (_name != null)
            {
                _name.text = name;
            }

            if (_clanTag != null)
            {
                _clanTag.Populate(clanAtlas, customColors, clanTag, clanSymbol, clanPrimaryColor, clanSecondaryColor);
            }
        }

        /// <summary>
        /// Hiding is immediate, with no fade-out. The fade is stopped so it cannot keep running on
        /// the deactivated card.
        /// </summary>
        private void Hide()
        {
            if (_fade != null)
                _fade.Stop();
            
            if(_canvasGroup != null)
                _canvasGroup.gameObject.SetActive(false);

            if (_weaponCardView != null)
                _weaponCardView.ClearWeaponImage();
        }
    }
}
