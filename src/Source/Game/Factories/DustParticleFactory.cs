using Source.Core.ZalbenexClientService;
using SBM.DependencyInjection.Factories;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Factories
{
    public sealed class DustParticleFactory : MonoFactory<DustParticle>
    {
        /// <summary>
        /// DustParticleInstaller builds this factory with an initial size of 6 instead of the
        /// default 10.
        /// </summary>
        public DustParticleFactory(DustParticle prefab, int initialSize = 10) : base(prefab, initialSize)
        {
            
        }
    }
}
