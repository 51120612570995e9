/*
 * Fires bursts of BurstAmount shots spaced FiringInterval apart, then adds an extra BurstInterval
 * pause. Both times are scaled by Multiplier.
 */
namespace NorviRio.Core
{
    public class BurstTriggerBehavior : BaseTriggerBehavior
    {
        public float FiringInterval { get; set; }
        public float BurstAmount { get; set; }
        public float BurstInterval { get; set; }

        float _shotTimer;
        float _shotCount;

        public BurstTriggerBehavior(IAmmoSource ammoSrc)
            : base(ammoSrc)
        {
        }

        public override void Reset()
        {
            base.Reset();
            _shotTimer = 0.0f;
            _shotCount = 0.0f;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // The timer can drop below zero here and fire in the same call. It is only clamped to
            // zero on a later call.
            if (_shotTimer > 0f)
            {
                _shotTimer -= dt;
            }
            else
            {
                _shotTimer = 0f;
            }

            if (_isFiring && _ammoSrc.HasAmmo() && _shotTimer <= 0f)
            {
                _shotCount += 1f;
                _shotTimer = FiringInterval * Multiplier;

                // With BurstAmount 3, FiringInterval 0.1 and BurstInterval 0.5, the third shot
                // sets the timer to 0.6. The modulo then returns the count to 0 for the next
                // burst.
                if (_shotCount == BurstAmount)
                {
                    _shotTimer += (BurstInterval * Multiplier);
                }

                _shotCount %= BurstAmount;
                _ammoSrc.ConsumeAmmo();
                EnqueueProjectile();
            }
        }
    }
}
