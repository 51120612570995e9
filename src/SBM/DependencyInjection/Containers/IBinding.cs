namespace SBM.DependencyInjection.Containers
{
    /// <summary>
    /// Chooses how a contract is provided.
    /// </summary>
    public interface IBinding<TContract>
    {
        /// <summary>One instance of the contract type itself, built by the container.</summary>
        IBindCondition AsSingle();

        /// <summary>The given instance, injected once.</summary>
        IBindCondition AsSingle(TContract instance);

        /// <summary>One instance of <typeparamref name="TImpl"/>, built by the container.</summary>
        IBindCondition AsSingle<TImpl>();

        /// <summary>The given instance, injected once.</summary>
        IBindCondition AsSingle<TImpl>(TImpl instance);

        /// <summary>One instance of <typeparamref name="TImpl"/>, its constructor given these arguments.</summary>
        IBindCondition AsSingle<TImpl>(params object[] args);

        /// <summary>A new instance of <typeparamref name="TImpl"/> on every resolve.</summary>
        IBindCondition AsTransient<TImpl>();

        /// <summary>One copy of the prefab, instantiated and injected on first resolve; kept across scenes when persistent.</summary>
        IBindCondition AsPrefab(UnityEngine.Object prefab, bool persistent = false);

        /// <summary>One copy of the prefab, instantiated and injected on first resolve; kept across scenes when persistent.</summary>
        IBindCondition AsPrefab<TImpl>(TImpl prefab, bool persistent = false) where TImpl : UnityEngine.Object;
    }
}
