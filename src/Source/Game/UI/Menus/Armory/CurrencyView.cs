/*
 * Shows the player's gold and paragon balances, read from the player cache, either set directly or
 * counted up with eased tweens, and bounces the matching meter when a coin or paragon particle
 * finishes. After injection, Initialize registers for menu-change and particle-complete signals,
 * applies the build's feature flag to the object's active state and fills the texts. Dispose
 * unregisters those handlers and clears the injected references. The balances last written are
 * kept so that a later tweened Refresh animates from them to the new values.
 */
using System;
using System.Collections;

using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.Tweens;

using TMPro;

using UnityEngine;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class CurrencyView : SBM.SBMBehaviour, SBM.DependencyInjection.IInitialize, IDisposable
    {
        [SerializeField]
        private TMP_Text _paragonText = default;

        [SerializeField]
        private TMP_Text _goldText = default;

        [SerializeField]
        private RectTransform _goldLocator = default;

        [SerializeField]
        private RectTransform _paragonLocator = default;

        [SerializeField]
        private Animator _goldMeterAnimator = default;

        [SerializeField]
        private Animator _paragonMeterAnimator = default;

        /// <summary>
        /// Hashed once and reused for every bounce trigger.
        /// </summary>
        private static readonly int BounceParam = Animator.StringToHash("Bounce");

        /// <summary>
        /// Duration passed to each balance tween.
        /// </summary>
        private const float TweenDuration = 0.5f;

        public Vector3 GoldLocator { get; private set; }
        public Vector3 ParagonLocator { get; private set; }

        [SBM.DependencyInjection.Inject]
        private IPlayerCache PlayerCache { get; set; }

        [SBM.DependencyInjection.Inject]
        private MenuChangedSignal MenuChangedSignal { get; set; }

        [SBM.DependencyInjection.Inject]
        private BuildSettings BuildSettings { get; set; }

        [SBM.DependencyInjection.Inject]
        private ParticleLifetimeCompleteSignal ParticleLifetimeCompleteSignal { get; set; }

        /// <summary>
        /// Menu-driven visibility, starting as true in Awake, so OnMenuChanged touches the object
        /// only when this value flips.
        /// </summary>
        private bool _isVisible = default;

        private ITween<int> _paragonTween = default;
        private ITween<int> _goldTween = default;

        /// <summary>
        /// Balances last written by Refresh, used as the starting values for the next tween.
        /// </summary>
        private int _paragonBalance = default;
        private int _goldBalance = default;

        //-------------------------------------------------------------------------------------
        protected override void Awake()
        {
            base.Awake();

            _isVisible = true;

            _paragonTween = new IntTweener();
            _goldTween = new IntTweener();

            // Positions are read once here, so later movement of the locator transforms does not
            // change these properties.
            this.GoldLocator = _goldLocator.position;

            this.ParagonLocator = _paragonLocator.position;
        }

        //-----------------------------------------------------------------------------------------
        public void Initialize()
        {
            // If a signal was not injected, the null-conditional skips its registration.
            this.MenuChangedSignal?.Register(OnMenuChanged);
            this.ParticleLifetimeCompleteSignal?.Register(OnParticleLifeTimeComplete);

            // The feature flag decides whether the view is active at all; OnMenuChanged also
            // combines it with menu visibility.
            gameObject.SetActive(BuildSettings.FeatureSettings.CurrencyView);

            // The first fill sets the texts directly, without animation.
            Refresh(false);
        }

        //-----------------------------------------------------------------------------------------
        public void Dispose()
        {
            // Unregistering happens before the properties are cleared, so the same signal
            // instances that Initialize registered with are used.
            this.MenuChangedSignal?.UnRegister(OnMenuChanged);
            this.ParticleLifetimeCompleteSignal?.UnRegister(OnParticleLifeTimeComplete);

            PlayerCache = null;
            MenuChangedSignal = null;
            BuildSettings = null;
            ParticleLifetimeCompleteSignal = null;
        }

        //-------------------------------------------------------------------------------------
        public void Refresh(bool tween = false)
        {
            // With no cache or no user data, nothing is shown and the stored balances stay as they
            // were.
            if (PlayerCache?.UserData != null)
            {
                var userProfile = PlayerCache.UserData.Profile;
                var paragonBalance = userProfile.Paragon;
                var goldBalance = userProfile.Gold;

                if (tween)
                {
                    // Each tween starts from the stored balance, which is the target of the
                    // previous Refresh, not the number on screen. Only changed currencies animate;
                    // for example, gold going from 100 to 150 counts up while an unchanged paragon
                    // text is left alone.
                    StopAllCoroutines();

                    if (_goldBalance != goldBalance)
                    {
                        SBMStartCoroutine(TweenBalance(_goldText, _goldTween, _goldBalance, goldBalance, TweenDuration));
                    }

                    if (_paragonBalance != paragonBalance)
                    {
                        SBMStartCoroutine(TweenBalance(_paragonText, _paragonTween, _paragonBalance, paragonBalance, TweenDuration));
                    }
                }
                else
                {
                    _paragonText.text = paragonBalance.ToString();
                    _goldText.text = goldBalance.ToString();
                }

                // Stored in both modes, so the next tweened Refresh starts from these values.
                _paragonBalance = paragonBalance;
                _goldBalance = goldBalance;
            }
        }

        //-------------------------------------------------------------------------------------
        private static IEnumerator TweenBalance(TMP_Text text, ITween<int> tween, int current, int updated, float duration)
        {
            if (text != null)
            {
                tween.Start(current, updated, EasingTypes.CubicOut, duration);

                while (tween.State == TweenState.Running)
                {
                    text.text = tween.Value.ToString();
                    yield return null;
                    tween.Update();
                }

                tween.Stop();
                text.text = updated.ToString();
            }
        }

        //-------------------------------------------------------------------------------------
        private void OnMenuChanged(MenuChangeData menuChangeData)
        {
            // Menus on which to hide the currency view:
            bool isVisible =
                menuChangeData.NewScreen != ScreenId.EndRoundRewards &&
                menuChangeData.NewScreen != ScreenId.BountyBoxOpen &&
                menuChangeData.NewScreen != ScreenId.BlueprintComplete &&
                menuChangeData.NewScreen != ScreenId.SeasonStart &&
                menuChangeData.NewScreen != ScreenId.SeasonResults;

            // The object is toggled only when visibility changes, and the feature flag must still
            // allow it to be shown.
            if (isVisible != _isVisible)
            {
                _isVisible = isVisible;
                gameObject.SetActive(_isVisible && BuildSettings.FeatureSettings.CurrencyView);
            }
        }

        //-------------------------------------------------------------------------------------
        private void OnParticleLifeTimeComplete(ParticleAttractor.ParticleType particleType)
        {
            // Coin particles bounce the gold meter and paragon particles bounce the paragon meter;
            // other types do nothing.
            if (particleType == ParticleAttractor.ParticleType.Coin)
            {
                _goldMeterAnimator.SetTrigger(BounceParam);
            }
            else if (particleType == ParticleAttractor.ParticleType.Paragon)
            {
                _paragonMeterAnimator.SetTrigger(BounceParam);
            }
        }
    }
}
