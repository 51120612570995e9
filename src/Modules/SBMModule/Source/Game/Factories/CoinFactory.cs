using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Factories;
using SBM.DependencyInjection.Installers;
using UnityEngine;

/// <summary>
/// Installs the factory for creating coin fountains
/// </summary>
public class CoinFactoryInstaller : MonoInstaller
{
    [SerializeField]
    private ParticleAttractor _particleAttractorPrefab;

    public override void InstallBindings(IContainer container)
    {
        container.BindSelf<ParticleLifetimeCompleteSignal>();
        container.Bind<CoinFountainFactory>().AsSingle().WithArguments(_particleAttractorPrefab, 5);
    }
}

public class CoinFountainFactory : MonoFactory<ParticleAttractor>
{
    public CoinFountainFactory(ParticleAttractor prefab, int initialSize = 10) : base(prefab, initialSize)
    {
        
    }
    
    /// <summary>
    /// Start a new coin fountain at source position
    /// </summary>
    /// <param name="sourcePos">Position where the coins will start to play their animation</param>
    /// <param name="destPosition">The travel destination for the coins</param>
    public ParticleAttractor StartNewCoinFountain(Transform parent, Vector3 sourcePos, Vector3 destPosition, int emissionRate, ParticleAttractor.ParticleType particleType, InitialParticleDeath onInitialParticleDeath = null, ParticleAttractorComplete onParticleAttractorComplete = null)
    {
        ParticleAttractor settler = Spawn();

        //Register with the events
        if (onInitialParticleDeath != null)
        {
            settler.InitialParticleDeathEvent += onInitialParticleDeath;
        }

        if (onParticleAttractorComplete != null)
        {
            settler.ParticleAttractorCompleteEvent += onParticleAttractorComplete;
        }
        
        Transform settlerTransform = settler.transform;
        settlerTransform.SetParent(parent);
        settlerTransform.localScale = Vector3.one;
        
        settler.StartCoinFountain(sourcePos, destPosition, emissionRate, particleType);

        return settler;
    }
}
