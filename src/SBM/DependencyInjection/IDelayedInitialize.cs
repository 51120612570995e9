namespace SBM.DependencyInjection
{
    /// <summary>
    /// Called after the object's <see cref="DelayInjectAttribute"/> properties were filled. May be called more than once.
    /// </summary>
    public interface IDelayedInitialize
    {
        void DelayedInitialize();
    }
}
