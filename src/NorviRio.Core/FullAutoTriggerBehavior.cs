/*
 * Automatic trigger. While held with ammo left, it consumes one round and queues a full-charge
 * projectile, then waits FiringInterval times Multiplier before the next. It queues at most one
 * shot per Update call.
 */
namespace NorviRio.Core
{
    public class FullAutoTriggerBehavior : BaseTriggerBehavior
    {
        public float FiringInterval { get; set; }

        float _shotTimer;

        public FullAutoTriggerBehavior(IAmmoSource ammoSrc)
            : base(ammoSrc)
        {
        }

        public override void Reset()
        {
            base.Reset();
            _shotTimer = 0.0f;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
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
                _ammoSrc.ConsumeAmmo();
                EnqueueProjectile();
                _shotTimer = FiringInterval * Multiplier;
            }
        }
    }
}
