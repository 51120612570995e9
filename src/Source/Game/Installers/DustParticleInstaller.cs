/*
 * Builds one DustParticleFactory from the prefab set in the inspector, with an initial size of 6,
 * and binds that instance as a singleton so every consumer shares one pool.
 */
using SBM.DependencyInjection.Installers;
using Source.Core.ZalbenexClientService;
using Source.Game.Factories;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Installers
{
    public sealed class DustParticleInstaller : MonoInstaller
    {
        [SerializeField] private DustParticle _dustParticlePrefab;

        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            // The factory is created here at install time, not by the container, so the size
            // argument is fixed in this line.
            DustParticleFactory dustParticleFactory = new DustParticleFactory(_dustParticlePrefab, 6);
            container.Bind<DustParticleFactory>().AsSingle(dustParticleFactory);
        }
    }
}
