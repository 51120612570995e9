namespace SBM.DependencyInjection.Containers
{
    /// <summary>
    /// What installers see of a container: bindings of contract types.
    /// </summary>
    public interface IContainer
    {
        /// <summary>
        /// Starts a binding of <typeparamref name="TContract"/>; finish it with one of the As... methods.
        /// </summary>
        IBinding<TContract> Bind<TContract>();

        /// <summary>
        /// Binds <typeparamref name="TContract"/> to a single instance of itself.
        /// </summary>
        IBindCondition BindSelf<TContract>();
    }
}
