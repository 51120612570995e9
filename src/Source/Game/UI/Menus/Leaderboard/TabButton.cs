/*
 * Drives one tab of a tab strip. A click on the button raises TabButtonPressed with this tab as
 * its argument. Select and Deselect are only called from outside this class. Select shows the
 * pressed sprite, a white label and the tab's panel; Deselect restores the sprite saved in Awake,
 * greys the label and hides the panel. IsSelected reports whichever of the two calls ran last.
 */
using SBM;
using Source.Core.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class TabButton : SBMBehaviour
    {
        public delegate void TabButtonPressedHandler(TabButton button);

        [SerializeField] private CustomColors _customColors = null;
        [SerializeField] private PressedButton _button = null;
        [SerializeField] private GameObject _panel = null;
        [SerializeField] private TMP_Text _text = null;

        private bool _selected = false;
        private Sprite _defaultSprite = null;

        public event TabButtonPressedHandler TabButtonPressed;

        public bool IsSelected => _selected;

        protected override void Awake()
        {
            base.Awake();

            if (_button != null)
            {
                _button.onClick.AddListener(OnTabButtonPressed);
            }
            else
            {
                LogError("Button reference not set! GameObject: {0}", name);
            }

            // Awake saves the sprite the button starts with, because Select overwrites the image
            // sprite and Deselect has no other way to restore it.
            _defaultSprite = _button.image.sprite;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_button != null)
            {
                _button.onClick.RemoveListener(OnTabButtonPressed);
            }
        }

        public void Select()
        {
            // The sprite is swapped only when the button uses sprite-swap transitions; in any
            // other transition mode the image is left as it is.
            if (_button.image != null && _button.transition == Selectable.Transition.SpriteSwap)
            {
                _button.image.sprite = _button.spriteState.pressedSprite;
            }

            if (_text != null)
            {
                _text.color = _customColors.White;
            }

            _selected = true;

            if (_panel != null)
            {
                _panel.gameObject.SetActive(true);
            }
        }

        public void Deselect()
        {
            if (_button.image != null && _button.transition == Selectable.Transition.SpriteSwap)
            {
                _button.image.sprite = _defaultSprite;
            }

            if (_text != null)
            {
                _text.color = _customColors.LightGrey;
            }

            _selected = false;

            if (_panel != null)
            {
                _panel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The event passes this instance, so one handler shared by several tabs can tell which tab
        /// was pressed.
        /// </summary>
        private void OnTabButtonPressed()
        {
            TabButtonPressed?.Invoke(this);
        }
    }
}
