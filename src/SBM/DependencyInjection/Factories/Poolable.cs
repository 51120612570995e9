/*
 * Create and Release only set the Active flag that ObjectFactory's Spawn searches for; an override
 * that skips the base leaves it unchanged.
 */
namespace SBM.DependencyInjection.Factories
{
    /// <summary>
    /// A pooled plain object.
    /// </summary>
    public abstract class Poolable : IPoolable
    {
        protected bool _active;

        public bool Active => _active;

        public virtual void Create()
        {
            _active = true;
        }

        public virtual void Release()
        {
            _active = false;
        }
    }
}
