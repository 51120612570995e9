/*
 * Shows five weapon stats (damage, fire rate, range, accuracy and mobility), each as a pair of
 * sliders: one for the base stat and one for the modded stat. SetWeapon reads base stats from the
 * weapon's type and deltas from the weapon. It gives the lower of base and base plus delta to the
 * base slider and the higher to the mod slider, and colors the mod fill red or green by the sign
 * of the delta. TweenSliders later animates all ten sliders in one direction. Awake zeroes the
 * sliders and logs missing references, and CustomColors and DataService must be injected before
 * SetWeapon runs.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class WeaponStatsView : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// Duration in seconds, about one third of a second, passed to every slider's Populate
        /// call.
        /// </summary>
        private const float TotalAnimationTime = 0.33333334f;

#pragma warning disable
        [SerializeField]
        private TweeningSlider _damageBaseSlider;

        [SerializeField]
        private TweeningSlider _fireRateBaseSlider;

        [SerializeField]
        private TweeningSlider _rangeBaseSlider;

        [SerializeField]
        private TweeningSlider _accuracyBaseSlider;

        [SerializeField]
        private TweeningSlider _mobilityBaseSlider;

        [SerializeField]
        private TweeningSlider _damageModSlider;

        [SerializeField]
        private TweeningSlider _fireRateModSlider;

        [SerializeField]
        private TweeningSlider _rangeModSlider;

        [SerializeField]
        private TweeningSlider _accuracyModSlider;

        [SerializeField]
        private TweeningSlider _mobilityModSlider;

        [SerializeField]
        private Image _damageFill;

        [SerializeField]
        private Image _fireRateFill;

        [SerializeField]
        private Image _rangeFill;

        [SerializeField]
        private Image _accuracyFill;

        [SerializeField]
        private Image _mobilityFill;
#pragma warning restore

        private CustomColors _customColors = null;
        private Weapon _weapon = null;
        private WeaponType _weaponType = null;
        private IDataService _dataService = null;

        [Inject]
        public CustomColors CustomColors
        {
            set { _customColors = value; }
        }

        [Inject]
        public IDataService DataService
        {
            set { _dataService = value; }
        }

        protected override void Awake()
        {
            base.Awake();

            // Every slider starts at zero so the first Populate begins from an empty bar.
            if (_damageBaseSlider != null) { _damageBaseSlider.value = 0.0f; }
            else { LogError("_damageBaseSlider is null"); }
            if (_damageModSlider != null) { _damageModSlider.value = 0.0f; }
            else { LogError("_damageModSlider is null"); }

            if (_fireRateBaseSlider != null) { _fireRateBaseSlider.value = 0.0f; }
            else { LogError("_fireRateBaseSlider is null"); }
            if (_fireRateModSlider != null) { _fireRateModSlider.value = 0.0f; }
            else { LogError("_fireRateModSlider is null"); }

            if (_rangeBaseSlider != null) { _rangeBaseSlider.value = 0.0f; }
            else { LogError("_rangeBaseSlider is null"); }
            if (_rangeModSlider != null) { _rangeModSlider.value = 0.0f; }
            else { LogError("_rangeModSlider is null"); }

            if (_accuracyBaseSlider != null) { _accuracyBaseSlider.value = 0.0f; }
            else { LogError("_accuracyBaseSlider is null"); }
            if (_accuracyModSlider != null) { _accuracyModSlider.value = 0.0f; }
            else { LogError("_accuracyModSlider is null"); }

            if (_mobilityBaseSlider != null) { _mobilityBaseSlider.value = 0.0f; }
            else { LogError("_mobilityBaseSlider is null"); }
            if (_mobilityModSlider != null) { _mobilityModSlider.value = 0.0f; }
            else { LogError("_mobilityModSlider is null"); }

            if (_damageFill == null) { LogError("_damageFill is null"); }
            if (_fireRateFill == null) { LogError("_fireRateFill is null"); }
            if (_rangeFill == null) { LogError("_rangeFill is null"); }
            if (_accuracyFill == null) { LogError("_accuracyFill is null"); }
            if (_mobilityFill == null) { LogError("_mobilityFill is null"); }
        }

        public void Initialize()
        {
            if (_customColors == null) { LogError("_customColors is null"); }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops any coroutines still running on this behaviour before it goes away.
            StopAllCoroutines();

            _customColors = null;
        }

        /// <summary>
        /// The flag tweenSlidersOnEnable is forwarded unchanged to all ten Populate calls.
        /// </summary>
        public void SetWeapon(Weapon weapon, bool tweenSlidersOnEnable)
        {
            _weapon = weapon;
            _weaponType = _dataService.GetWeaponType(weapon.WeaponTypeID);

            // The fill colors are set before the null checks below, so they change even when the
            // type lookup fails.
            SetSliderColor(_damageFill, _weapon.DamageModDelta);
            SetSliderColor(_fireRateFill, _weapon.FireRateModDelta);
            SetSliderColor(_rangeFill, _weapon.RangeModDelta);
            SetSliderColor(_accuracyFill, _weapon.AccuracyModDelta);
            SetSliderColor(_mobilityFill, _weapon.MobilityModDelta);

            // Nothing is populated when the data service has no type for the weapon's
            // WeaponTypeID.
            if (_weaponType != null && _weapon != null)
            {
                // the base slider should animate up first (if there's enough room to display the mod delta)
                float targetDamage = (_weapon.DamageModDelta > 0) ? _weaponType.StatDamage : _weaponType.StatDamage + _weapon.DamageModDelta;
                float targetFireRate = (_weapon.FireRateModDelta > 0) ? _weaponType.StatFireRate : _weaponType.StatFireRate + _weapon.FireRateModDelta;
                float targetRange = (_weapon.RangeModDelta > 0) ? _weaponType.StatRange : _weaponType.StatRange + _weapon.RangeModDelta;
                float targetAccuracy = (_weapon.AccuracyModDelta > 0) ? _weaponType.StatAccuracy : _weaponType.StatAccuracy + _weapon.AccuracyModDelta;
                float targetMobility = (_weapon.MobilityModDelta > 0) ? _weaponType.StatMobility : _weaponType.StatMobility + _weapon.MobilityModDelta;

                // Each mod target is the larger of base and base plus delta, and each base target
                // is the smaller. With StatDamage 60 and delta +10, the base is 60 and the mod 70;
                // with delta −10, the base is 50 and the mod 60; with delta 0, both are 60.
                float targetDamageMod = (_weapon.DamageModDelta <= 0) ? _weaponType.StatDamage : _weaponType.StatDamage + _weapon.DamageModDelta;
                float targetFireRateMod = (_weapon.FireRateModDelta <= 0) ? _weaponType.StatFireRate : _weaponType.StatFireRate + _weapon.FireRateModDelta;
                float targetRangeMod = (_weapon.RangeModDelta <= 0) ? _weaponType.StatRange : _weaponType.StatRange + _weapon.RangeModDelta;
                float targetAccuracyMod = (_weapon.AccuracyModDelta <= 0) ? _weaponType.StatAccuracy : _weaponType.StatAccuracy + _weapon.AccuracyModDelta;
                float targetMobilityMod = (_weapon.MobilityModDelta <= 0) ? _weaponType.StatMobility : _weaponType.StatMobility + _weapon.MobilityModDelta;

                // Populate runs only while this component is active and enabled; otherwise the
                // sliders keep their previous values.
                if (isActiveAndEnabled && _weaponType != null)
                {
                    _damageBaseSlider.Populate(targetDamage, TotalAnimationTime, tweenSlidersOnEnable);
                    _fireRateBaseSlider.Populate(targetFireRate, TotalAnimationTime, tweenSlidersOnEnable);
                    _rangeBaseSlider.Populate(targetRange, TotalAnimationTime, tweenSlidersOnEnable);
                    _accuracyBaseSlider.Populate(targetAccuracy, TotalAnimationTime, tweenSlidersOnEnable);
                    _mobilityBaseSlider.Populate(targetMobility, TotalAnimationTime, tweenSlidersOnEnable);

                    _damageModSlider.Populate(targetDamageMod, TotalAnimationTime, tweenSlidersOnEnable);
                    _fireRateModSlider.Populate(targetFireRateMod, TotalAnimationTime, tweenSlidersOnEnable);
                    _rangeModSlider.Populate(targetRangeMod, TotalAnimationTime, tweenSlidersOnEnable);
                    _accuracyModSlider.Populate(targetAccuracyMod, TotalAnimationTime, tweenSlidersOnEnable);
                    _mobilityModSlider.Populate(targetMobilityMod, TotalAnimationTime, tweenSlidersOnEnable);
                }
            }
        }

        /// <summary>
        /// The same direction goes to all ten sliders, so the "up" in the comments below is really
        /// whatever the caller passes.
        /// </summary>
        public void TweenSliders(bool up)
        {
            // tween the base sliders up
            _damageBaseSlider.TweenSlider(up);
            _fireRateBaseSlider.TweenSlider(up);
            _rangeBaseSlider.TweenSlider(up);
            _accuracyBaseSlider.TweenSlider(up);
            _mobilityBaseSlider.TweenSlider(up);

            // tween the mod sliders up
            _damageModSlider.TweenSlider(up);
            _fireRateModSlider.TweenSlider(up);
            _rangeModSlider.TweenSlider(up);
            _accuracyModSlider.TweenSlider(up);
            _mobilityModSlider.TweenSlider(up);
        }

        /// <summary>
        /// A negative delta gives red, while zero or a positive delta gives green.
        /// </summary>
        private void SetSliderColor(Image modFill, float modValue)
        {
            modFill.color = (modValue < 0.0f) ? _customColors.RedModStat : _customColors.GreenModStat;
        }
    }
}
