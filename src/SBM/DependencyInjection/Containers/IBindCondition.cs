namespace SBM.DependencyInjection.Containers
{
    /// <summary>
    /// Further conditions of a binding.
    /// </summary>
    public interface IBindCondition
    {
        /// <summary>
        /// Values for the constructor's parameters, matched by type in order; they come before the container's bindings.
        /// </summary>
        IBindCondition WithArguments(params object[] args);

        /// <summary>
        /// Creates the instance when the context is built, even if nothing injects it.
        /// </summary>
        void NonLazy();
    }
}
