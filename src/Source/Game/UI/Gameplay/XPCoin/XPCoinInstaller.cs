namespace Source.Game.UI.Gameplay.XPCoin
{
    using SBM.DependencyInjection.Installers;
    using SBM.DependencyInjection.Containers;
    using UnityEngine;

    /// <summary>
    /// The Coin installer is used to bind the coin pool/factory to the container
    /// </summary>
    public sealed class XPCoinInstaller : MonoInstaller
    {
        /// <summary>
        /// Number of coins to spawn at the beginning
        /// </summary>
        private const int PoolSize = 4;

        /// <summary>
        /// The xp coin prefab.
        /// </summary>
        [SerializeField]
        private PlayerSeeker _xpCoinPrefab = null;

        /// <summary>
        /// This method binds the coin factory pool to the container.
        /// </summary>
        /// <param name="container">The container.</param>
        public override void InstallBindings(IContainer container)
        {
            container.Bind<XPCoinFactory>().AsSingle<XPCoinFactory>()
                .WithArguments(_xpCoinPrefab, PoolSize);
        }
    }
}
