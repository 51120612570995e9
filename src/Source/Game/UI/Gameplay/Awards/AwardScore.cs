/*
 * HUD element that counts a score up with an integer tween while the element animates in. Enter
 * adds the new points to the value already shown, and Tick moves the tween forward and writes the
 * number to the text each frame. The total returns to zero only when the element is hidden, so
 * scores from events close together add up in one popup.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Utility;
using Source.Core.Tweens;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardScore : AnimateUIElement
    {
        /// <summary>
        /// Injected integer tween; it drives the counted-up number separately from the base
        /// element's scale animation.
        /// </summary>
        private ITween<int> _scoreTweener;
        /// <summary>
        /// Value currently on screen; it is the starting point for the next Enter.
        /// </summary>
        private int _currentScore;
        [SerializeField] private TextMeshProUGUI _text;
        
        [Inject]
        private ITween<int> ScoreTweener
        {
            get { return _scoreTweener; }
            set { _scoreTweener = value; }
        }

        public override void Initialize()
        {
            base.Initialize();

            if (_scoreTweener == null)
            {
                LogError("Unable to find score tweener!");
            }
            
            if (_text == null)
            {
                LogError("Score text not found! GameObject: {0}", name);    
            }
        }

        public override void Tick()
        {
            base.Tick();
            // The text is rewritten only while the tween is running, and the number string comes
            // from LUTUtility.
            if (_scoreTweener != null && _scoreTweener.State == TweenState.Running)
            {
                _scoreTweener.Update();
                _currentScore = _scoreTweener.Value;
                _text.text = LUTUtility.GetIntStringFromLUT(_currentScore);
            }
        }
        
        protected override void Activate(bool show = true)
        {
            base.Activate(show);
            _text.enabled = _show;
            // Hiding clears the total, so the next popup counts from zero.
            if (!_show)
            {
                _currentScore = 0;
            }
        }
        
        public void Enter(int targetScore, Vector3 startScale, Vector3 endScale, float time = 1f, EasingTypes type = EasingTypes.CubicOut)
        {
            base.Enter(startScale, endScale, time, type);
            // The count runs linearly from the shown value up to that value plus targetScore, over
            // the same time as the scale animation.
            _scoreTweener.Start(_currentScore, _currentScore + targetScore, EasingTypes.LinearIn, time);
        }
    }
}
