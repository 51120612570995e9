/*
 * Binds one bounty indicator factory that pools the serialized prefab, starting with a pool of
 * one.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.BountyIndicator
{
    public sealed class BountyIndicatorInstaller : MonoInstaller
    {
        private const int PoolSize = 1;
        [SerializeField] private PlayerSeeker _bountyIndicatorPrefab = null;

        public override void InstallBindings(IContainer container)
        {
            // No NonLazy call here, unlike the other installers, so the factory is built when
            // something first asks for it.
            container.Bind<BountyIndicatorFactory>()
                .AsSingle<BountyIndicatorFactory>()
                .WithArguments(_bountyIndicatorPrefab, PoolSize);
        }
    }
}
