/*
 * Registers the award manager as a single, non-lazy service and hands it the HUD widgets and audio
 * set on this scene object. Because it is non-lazy, the manager is built up front, so its signal
 * subscriptions are live before any award fires.
 */
using SBM.DependencyInjection.Installers;
using  SBM.DependencyInjection.Containers;
using Source.Core.Audio;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardManagerInstaller : MonoInstaller
    {
        [SerializeField] private AwardScore _awardScore = null;
        [SerializeField] private AwardMedal _medal1 = null;
        [SerializeField] private AwardMedal _medal2 = null;
        [SerializeField] private AwardKill _kill1 = null;
        [SerializeField] private AwardKill _kill2 = null;
        [SerializeField] private AudioEvent _defaultMedalAudio = null;
        [SerializeField] private AwardAudio[] _awardAudio = null;
		
        public override void InstallBindings(IContainer container)
        {
            container.Bind<AwardManager>()
                .AsSingle<AwardManager>()
                .WithArguments(_awardScore, _medal1, _medal2, _kill1, _kill2, _defaultMedalAudio, _awardAudio)
                .NonLazy();
        }
    }
}
