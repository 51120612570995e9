/*
 * Slider that animates its value between 0 and a stored target over a stored duration, using a
 * coroutine. Populate stores the target, the duration and a tween-up flag; when the flag is set it
 * starts a tween at once and again on every later enable. Disabling stops any running tween and
 * clears the handle so a new one can start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI {
    public class TweeningSlider : Slider {
        private float _tweeningValue;
        private float _to;
        private float _time;
        private bool  _tweenUpOnEnable;
        private Coroutine _coroutine;


        protected override void OnEnable() {
            base.OnEnable();

            if (this._tweenUpOnEnable && this.isActiveAndEnabled) {
                this.TweenSlider(true);
            }
        }
        protected override void OnDisable() {
            base.OnDisable();

            if (this._coroutine != null) {
                this.StopCoroutine(this._coroutine);
                this._coroutine = null;
            }
        }

        public void Populate(float to, float time, bool tweenUpOnEnable) {
            this._to              = to;
            this._time            = time;
            this._tweenUpOnEnable = tweenUpOnEnable;

            if (this._tweenUpOnEnable) {
                this.TweenSlider(true);
            }
        }

        public void TweenSlider(bool up) {
            // A call made while a tween is running, or while the slider is inactive, is ignored
            // rather than restarting the tween.
            if (this.isActiveAndEnabled && this._coroutine == null) {
                this._coroutine = this.StartCoroutine(this.TweenSliderInternal(up));
            }
        }
        private IEnumerator TweenSliderInternal(bool up) {
            float timer = 0.0f;

            while (timer < this._time) {
                timer += Time.deltaTime;
                float t = Mathf.Clamp01(timer / this._time);

                if (!up) {
                    t = 1.0f - t;
                }

                // t rises from 0 to 1 going up and falls from 1 to 0 going down; e.g. a target of
                // 0.8 over 2 s gives 0.2 after 0.5 s going up, and the Slider still clamps to its
                // own min and max.
                this.value = this._to * t;

                yield return null;
            }
            this._coroutine = null;
        }
    }
}
