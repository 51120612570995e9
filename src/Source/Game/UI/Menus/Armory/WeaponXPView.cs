/*
 * Drives a level label and an XP bar with "current/max" text for one weapon type. Init sets the
 * type and empties the bar. SetXP turns a total XP into progress within the current level and
 * notes level-ups and max level. Tween and TweenWithFanfare then run TweenInternal, which animates
 * from the last shown value to the target, in two phases when the level went up. Separately, the
 * view listens to the particle lifetime signal from Initialize until Dispose and plays the XP icon
 * animation when an XP bonus particle finishes.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using Source.Core.WebServices.Data;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class WeaponXPView : SBM.SBMBehaviour, IInitialize, IDisposable
    {
        private const float StandardAnimationTime = 0.25f;
        private const float FanfareAnimationTime = 0.75f;
        /// <summary>
        /// The numerator is bold only while a fanfare tween runs, and the final text always uses
        /// the standard format.
        /// </summary>
        private const string BoldXPFormat = "<b>{0}</b>/{1}";
        private const string StandardXPFormat = "{0}/{1}";

        private WeaponType _weaponType = null;
        private SBM.SBMCoroutine _tween = null;
        private int _xp;
        private int _maxXP;
        /// <summary>
        /// This is the value last shown on the bar and the start of the next tween; Init resets it
        /// to 0.
        /// </summary>
        private int _initialXP;
        private bool _isAtMaxLevel = false;
        /// <summary>
        /// A level of 0 means no level has been seen yet, so the first SetXP call never counts as a
        /// level-up.
        /// </summary>
        private int _currentLevel;
        private bool _isLevelingUp = false;

#pragma warning disable
        [SerializeField]
        private Slider _xpSlider;

        [SerializeField]
        private TMP_Text _xpText;

        [SerializeField]
        private TMP_Text _levelText;

        [SerializeField]
        private RectTransform _attractorTarget;

        [SerializeField]
        private XPIcon _xpIcon;
#pragma warning restore

        [Inject]
        private ParticleLifetimeCompleteSignal ParticleLifetimeCompleteSignal
        {
            get;
            set;
        }

        public RectTransform AttractorLocator
        {
            get { return _attractorTarget; }
        }

        /// <summary>
        /// Returns progress within the current level, or the full span of the last level at max
        /// level, rather than the weapon's total XP.
        /// </summary>
        public int CurrentXPGain
        {
            get { return _xp; }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
            ParticleLifetimeCompleteSignal.Register(OnParticleLifetimeComplete);
        }

        public void Dispose()
        {
            ParticleLifetimeCompleteSignal?.UnRegister(OnParticleLifetimeComplete);
            ParticleLifetimeCompleteSignal = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_tween != null && _tween.IsRunning)
            {
                _tween.Stop();
            }
            _tween = null;
        }

        public void Init(WeaponType weaponType)
        {
            _weaponType = weaponType;

            if (_xpSlider != null)
            {
                _xpSlider.value = 0.0f;
            }

            _initialXP = 0;
        }

        public void SetXP(int level, int xp)
        {
            if (_weaponType != null)
            {
                int levelXP = WeaponUtils.GetLevelXP(_weaponType, level);
                int xpToComplete = WeaponUtils.GetXPToCompleteLevel(_weaponType, level);

                // Once set, the flag stays true across later SetXP calls until TweenInternal
                // clears it. For example, going from level 2 to level 3 sets it.
                if (_currentLevel != 0 && !_isLevelingUp)
                {
                    _isLevelingUp = _currentLevel < level;
                }

                _currentLevel = level;
                // Max level is detected when no next-level goal exists, because
                // GetXPToCompleteLevel then returns the same value as GetLevelXP.
                _isAtMaxLevel = xpToComplete == levelXP;

                if (_isAtMaxLevel)
                {
                    // At max level the bar shows the whole span of the last level as full: with
                    // level 3 at 250 and level 2 at 100, both _xp and _maxXP become 150.
                    int currentLevelXP = WeaponUtils.GetLevelXP(_weaponType, level - 1);
                    int targetXP = levelXP - currentLevelXP;

                    _xp = targetXP;
                    _maxXP = targetXP;
                }
                else
                {
                    // Below max level, 160 XP at level 2 (100 to 250) gives _xp 60 and _maxXP 150.
                    _xp = xp - levelXP;
                    _maxXP = xpToComplete - levelXP;
                }

                if (_levelText != null)
                {
                    _levelText.text = string.Format("LVL {0}", SBM.Utility.LUTUtility.GetIntStringFromLUT(level));
                }
            }
            else
            {
                LogError("You must initialize the xp view with a weapon type");
            }
        }

        public void Tween(bool up)
        {
            if (_tween != null && _tween.IsRunning)
            {
                _tween.Stop();
            }

            // Tween is skipped when the object is inactive in the hierarchy, while
            // TweenWithFanfare starts regardless.
            if (gameObject.activeInHierarchy)
            {
                _tween = SBMStartCoroutine(TweenInternal(up, false, StandardAnimationTime));
            }
        }

        public void TweenWithFanfare(bool up)
        {
            if (_tween != null && _tween.IsRunning)
            {
                _tween.Stop();
            }

            _tween = SBMStartCoroutine(TweenInternal(up, true, FanfareAnimationTime));
        }

        private IEnumerator TweenInternal(bool up, bool boldTween, float totalAnimDuration)
        {
            // Tweening up does nothing at max level when the bar already shows the target.
            if (_xpSlider == null || _xpText == null || (up && _isAtMaxLevel && _initialXP == _xp))
            {
                yield break;
            }

            float timer = 0.0f;
            float initialXP = _initialXP;
            // Tweening down always animates toward 0.
            float endXP = up ? _xp : 0.0f;
            int currentXP;
            string xpFormat = boldTween ? BoldXPFormat : StandardXPFormat;

            _xpText.text = string.Format(xpFormat, initialXP, _maxXP);

            float lerpTarget = endXP;
            float animDuration = totalAnimDuration;
            float secondLerpTime = totalAnimDuration;

            // The duration is split between the phases in proportion to the XP each covers. For
            // example, from 120 of 150 with 30 XP into the new level, firstDelta is 30 and
            // secondDelta is 60. That gives percent 0.5, so a 0.75 s fanfare spends 0.375 s on
            // each phase.
            if (up && _isLevelingUp)
            {
                // handle the case where we need to do two different lerps - one to fill up 
                // the current level's progress to 100% and then a second one to indicate 
                // the new level's progress
                lerpTarget = _maxXP;
                float firstDelta = _maxXP - initialXP;
                float secondDelta = firstDelta + endXP;

                float percent = firstDelta / secondDelta;

                animDuration = totalAnimDuration * percent;
                secondLerpTime = totalAnimDuration - animDuration;
            }

            while (timer < animDuration)
            {
                timer += Time.deltaTime;
                float lt = Mathf.Clamp01(timer / animDuration);

                currentXP = (int)Mathf.Lerp(initialXP, lerpTarget, lt);

                // Reaching _maxXP below max level shows 0, so during a level-up the bar wraps to
                // empty instead of sitting full.
                if (!_isAtMaxLevel && currentXP == _maxXP)
                {
                    currentXP = 0;
                }

                _xpText.text = string.Format(xpFormat, currentXP, _maxXP);
                _xpSlider.value = (float)currentXP / (float)_maxXP;
                // Tracking the shown value lets an interrupted tween resume from where the bar
                // stopped.
                _initialXP = currentXP;

                yield return null;

                // After the first phase's last frame, the loop restarts from 0 toward the new
                // level's progress using the remaining time. Clearing the flag ensures this
                // happens only once.
                if (up && _isLevelingUp && lt > 0.999f)
                {
                    _isLevelingUp = false;
                    lerpTarget = endXP;
                    initialXP = 0.0f;
                    timer = 0.0f;
                    animDuration = secondLerpTime;
                }
            }

            // The final text shows the target in the standard format even after a bold tween; the
            // slider keeps its last frame's value.
            _xpText.text = string.Format(StandardXPFormat, endXP, _maxXP);
        }

        private void OnParticleLifetimeComplete(ParticleAttractor.ParticleType particleType)
        {
            // Only XP bonus particles trigger the icon animation; other particle types are
            // ignored.
            if (particleType == ParticleAttractor.ParticleType.XPBonus)
            {
                _xpIcon.PlayAnimation();
            }
        }
    }
}
