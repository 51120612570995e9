/*
 * Shows a loading indicator by reparenting itself under a target's locator while active and back
 * under an inactive parent otherwise, switching a blocker overlay on and off with it. Initialize
 * subscribes to the application-reload signal and Unity's sceneLoaded event, and both of them turn
 * the spinner off; Dispose removes both subscriptions and is meant to pair with Initialize. While
 * active, Update pulses the alpha of each image in a staggered cycle.
 */
using System;
using Source.Core.Connectivity;
using SBM;
using SBM.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;

using Scene = UnityEngine.SceneManagement.Scene;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Source.Game.UI {
    public class Spinner : SBMBehaviour, IInitialize, IDisposable {
        [SerializeField]
        private SpinnerBlocker _spinnerBlocker;

        [SerializeField]
        private Image[] _images;

        [SerializeField]
        private Transform _inactiveParent;

        [SerializeField]
        private float _spinDuration = 1.0f;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _minAlpha = 0.5f;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _maxAlpha = 1.0f;

        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        protected override void Awake() {
            base.Awake();
        }

        public void Initialize() {
            this.ApplicationReloadSignal.Register(this.OnApplicationReload);
            SceneManager.sceneLoaded += this.OnSceneLoaded;
        }

        public void Dispose() {
            this.ApplicationReloadSignal.UnRegister(this.OnApplicationReload);
            this.ApplicationReloadSignal = null;
            SceneManager.sceneLoaded   -= this.OnSceneLoaded;
        }

        private void Update() {
            for (int i = 0; i < this._images.Length; i++) {
                Color alpha = this._images[i].color;
                // Each image lags the one before it by duration/count. With 4 images and a 1 s
                // duration at time 2.3, image 0 gets factor 0.7 (alpha 0.85 with the defaults) and
                // image 1 gets 0.95 (alpha 0.975).
                float alphaDifference = (float)i / this._images.Length;
                float alphaFactor = 1.0f - Mathf.Repeat(Time.time - (this._spinDuration * alphaDifference), 
                                                        this._spinDuration) / this._spinDuration;

                alpha.a = Mathf.Lerp(this._minAlpha, this._maxAlpha, alphaFactor);
                this._images[i].color = alpha;
            }
        }

        public void SetIsSpinning(bool newIsSpinning, SpinnerTarget target, bool showSpinnerBlockerMessage = true) {
            // target is dereferenced only when turning the spinner on, so callers may pass null
            // when turning it off, as the reload and scene handlers do; passing false keeps the
            // spinner's local layout under the new parent.
            this.transform.SetParent(newIsSpinning ? 
                                         target.SpinnerLocator : this._inactiveParent, false);
            if (target != null) {
                target.SetSpinner(newIsSpinning);
            }

            this._spinnerBlocker.ShowSpinnerBlockerMessage = showSpinnerBlockerMessage;
            this._spinnerBlocker.SetActive(newIsSpinning, "Please Wait...");
            this.gameObject.SetActive(newIsSpinning);
        }

        private void OnApplicationReload(SceneLocation sceneLocation) {
            this.SetIsSpinning(false, null, true);
        }


        private void OnSceneLoaded(Scene newScene, UnityEngine.SceneManagement.LoadSceneMode sceneLoadMode) {
            this.SetIsSpinning(false, null, true);
        }
    }
}
