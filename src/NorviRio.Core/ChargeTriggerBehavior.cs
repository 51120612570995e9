/*
 * Charging trigger. Holding starts a charge timer. Releasing after at least MinCharge fires one
 * projectile, and holding until MaxRelease fires on its own. The shot's charge is the held time
 * mapped from MinCharge..MaxCharge onto 0..1. FiringInterval blocks new charging after each shot.
 * All times are scaled by Multiplier.
 */
namespace NorviRio.Core
{
    public class ChargeTriggerBehavior : BaseTriggerBehavior
    {
        public float MinCharge { get; set; }
        public float MaxCharge { get; set; }
        public float MaxRelease { get; set; }
        public float FiringInterval { get; set; }

        float _chargeTimer;
        float _shotTimer;

        public ChargeTriggerBehavior(IAmmoSource ammoSrc)
            : base(ammoSrc)
        {
        }

        public override void Reset()
        {
            base.Reset();
            _chargeTimer = 0.0f;
            _shotTimer = 0.0f;
        }

        public override void SetFiringState(bool newFiringState)
        {
            // Presses and releases made while out of ammo or during the interval are still
            // recorded below but start or fire nothing. A release before MinCharge fires nothing.
            if (_ammoSrc.HasAmmo() && _shotTimer <= 0f)
            {
                if (!_isFiring && newFiringState)
                {
                    //start charging
                    _chargeTimer = 0.0f;
                }

                //if let go of trigger and charged enough
                if (_isFiring && !newFiringState && _chargeTimer >= MinCharge * Multiplier)
                {
                    Fire();
                }
            }

            base.SetFiringState(newFiringState);
        }

        public override void Update(float dt)
        {
            //firing logic occurs inside of SetFiringState
            base.Update(dt);

            // Running out of ammo clears both timers, so a held trigger keeps no leftover charge.
            if (!_ammoSrc.HasAmmo())
            {
                _chargeTimer = 0.0f;
                _shotTimer = 0.0f;
                return;
            }

            if (_isFiring && _shotTimer <= 0f)
            {
                _chargeTimer += dt;

                //might need to fire automatically
                if (_chargeTimer >= MaxRelease * Multiplier)
                {
                    Fire();
                }
            }

            _shotTimer = MathUtils.Max(0f, _shotTimer - dt);
        }

        void Fire()
        {
            // With MinCharge 0.2, MaxCharge 1.0 and 0.6 s held, charge is (0.6 - 0.2) / 0.8 = 0.5.
            // An automatic release past MaxCharge is clamped to 1.
            float charge = (_chargeTimer - MinCharge * Multiplier) /
                           ((MaxCharge * Multiplier) - (MinCharge * Multiplier));

            charge = MathUtils.Clamp01(charge);

            EnqueueProjectile(charge);

            _ammoSrc.ConsumeAmmo();
            // Because the timer is cleared, a trigger still held after an automatic release starts
            // a new charge once the interval has passed.
            _chargeTimer = 0.0f;
            _shotTimer = FiringInterval * Multiplier;
        }
    }
}
