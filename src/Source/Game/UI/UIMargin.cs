/*
 * Shows or hides its own GameObject to match the value of the injected navigation toggle signal.
 * Initialize subscribes, or logs an error if injection left the signal null, and OnDestroy
 * unsubscribes. The subscription stays in place while the object is inactive, so a later toggle
 * can show it again.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Game.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI {
    public sealed class UIMargin : SBMBehaviour, IInitialize {
        private NavigationToggleSignal _navigationToggleSignal;

        [Inject]
        public NavigationToggleSignal NavigationToggleSignal { set { this._navigationToggleSignal = value; } }

        public void Initialize() {
            if (this._navigationToggleSignal != null) {
                this._navigationToggleSignal.Event += this.OnNavigationToggleSignal;
            }
            else {
                this.LogError("Navigation toggle failed to inject! GameObject: {0}", this.name);
            }
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            if (this._navigationToggleSignal != null) {
                this._navigationToggleSignal.Event -= this.OnNavigationToggleSignal;
                this._navigationToggleSignal        = null;
            }
        }

        private void OnNavigationToggleSignal(bool show) {
            this.gameObject.SetActive(show);
        }
    }

}
