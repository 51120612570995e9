namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// A pooled behaviour: its object is active while it is out of the pool.
    /// </summary>
    public abstract class MonoPoolable : SBMBehaviour, IPoolable
    {
        protected bool _active;

        public bool Active => _active;

        public virtual void Create()
        {
            _active = true;
            gameObject.SetActive(true);
        }

        public virtual void Release()
        {
            _active = false;
            gameObject.SetActive(false);
        }
    }
}
