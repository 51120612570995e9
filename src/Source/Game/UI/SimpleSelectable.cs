/*
 * Pairs a card view with a pressed button and raises CardSelected whenever the button reports a
 * pointer down.
 */
using SBM;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI {
    public sealed class SimpleSelectableCardView : SBMBehaviour {

        [SerializeField]
        private PressedButton _button;
        [SerializeField]
        private CardView _cardView;

        public CardView Card {
            get {
                return this._cardView;
            }
        }

        protected override void Awake() {
            base.Awake();

            if (this._button != null) {
                // The handler is added in Awake and removed in OnDestroy, so it lasts exactly as
                // long as this component.
                this._button.PointerDown += this.OnSlotSelected;
            }
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            if (this._cardView != null) {
                // On destroy the card's sprite is cleared before the button handler is removed.
                this._cardView.ClearSprite();
            }
            if (this._button != null) {
                this._button.PointerDown -= this.OnSlotSelected;
            }
        }

        private void OnSlotSelected() {
            this.CardSelected?.Invoke();
        }

        public event CardSelectedHandler CardSelected;
        public delegate void CardSelectedHandler();
    }
}
