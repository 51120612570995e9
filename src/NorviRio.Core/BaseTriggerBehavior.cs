using System.Collections.Generic;

namespace NorviRio.Core
{
    /// <summary>
    /// Subclasses decide when a shot happens and queue its charge; the consumer drains the queue
    /// with DequeueProjectile.
    /// </summary>
    public abstract class BaseTriggerBehavior
    {
        protected bool _isFiring;
        protected IAmmoSource _ammoSrc;
        private float _multiplier;

        private readonly Queue<float>
            _projectileQueue = new Queue<float>(); //chrg values, one for each projectile in order

        public BaseTriggerBehavior(IAmmoSource ammoSource)
        {
            _ammoSrc = ammoSource;
            _multiplier = 1.0f;
        }

        public float Multiplier
        {
            get { return _multiplier; }
            set { _multiplier = value; }
        }

        public virtual void SetFiringState(bool isFiring)
        {
            _isFiring = isFiring;
        }

        public virtual void Update(float dt)
        {
        }

        public virtual void Reset()
        {
            _isFiring = false;
            // Pending queued shots are discarded, not fired.
            _projectileQueue.Clear();
        }

        //Using dequeue here as it's called within a while and we only want to remove it
        //as soon as possible to stop hitting infinite loops
        public bool DequeueProjectile(out float projectileCharge)
        {
            // An empty queue reports false with a charge of 0.
            if (_projectileQueue.Count == 0)
            {
                projectileCharge = 0.0f;
                return false;
            }

            projectileCharge = _projectileQueue.Dequeue();

            return true;
        }

        protected void EnqueueProjectile()
        {
            // Non-charging triggers always fire at full charge 1.
            EnqueueProjectile(1.0f);
        }

        protected void EnqueueProjectile(float charge)
        {
            _projectileQueue.Enqueue(charge);
        }
    }
}
