/*
 * Shows a game mode's name and sprite inside a CanvasGroup container. Awake logs an error for each
 * unassigned reference but does not stop; Set and Display later skip their work when their own
 * references are missing. Visibility is read from the container's alpha, not from the GameObject's
 * active state.
 */
using SBM;
using SBM.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Title {
    public sealed class GameModeTitle : SBMBehaviour, IGameModeTitle, IDisplayable, IInitialize {
        private Sprite _gameModeSprite;

        [SerializeField]
        private TextMeshProUGUI _timeLeftText;

        [SerializeField]
        private Image           _gameModeImage;
        [SerializeField]
        private TextMeshProUGUI _gameModeText;
        [SerializeField]
        private CanvasGroup _container;


        public bool Visible {
            // Reports hidden when no container is assigned; any alpha above zero, including a
            // partial fade, counts as visible.
            get { return this._container != null && this._container.alpha > 0.0f; }
        }

        protected override void Awake() {
            base.Awake();

            if (this._timeLeftText == null) {
                this.LogError("Time left text reference not set! GameObject: {0}", this.name);
            }
            if (this._gameModeImage == null) {
                this.LogError("Game mode image reference not set! GameObject: {0}", this.name);
            }
            if (this._gameModeText == null) {
                this.LogError("Game mode text reference not set! GameObject: {0}", this.name);
            }
            if (this._gameModeImage == null) {
                this.LogError("Game mode image reference not set! GameObject: {0}", this.name);
            }
        }

        public void Initialize() { }

        protected override void OnDestroy() {
            base.OnDestroy();
        }

        public void Display(bool show = true) {
            if (this._container != null) {
                this._container.Display(show);
            }
        }

        public void Set(string modeName, Sprite sprite) {
            // ReferenceEquals checks only for a true null reference and bypasses Unity's
            // overloaded null check, so an assigned but destroyed component still passes here,
            // unlike the == checks in Awake.
            if (!ReferenceEquals(this._gameModeText, null) &&
                !ReferenceEquals(this._gameModeImage, null)) {
                this._gameModeText.text    = modeName;
                this._gameModeImage.sprite = sprite;
            }
        }
    }
}
