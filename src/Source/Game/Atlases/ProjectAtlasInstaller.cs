/*
 * Registers five atlas wrappers as singletons in the dependency container, each built from a
 * SpriteAtlas assigned in the Unity inspector. InstallBindings must run before anything resolves
 * these types.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public sealed class ProjectAtlasInstaller : MonoInstaller
    {
        [SerializeField]
        private SpriteAtlas _gameModeAtlas;

        [SerializeField]
        private SpriteAtlas _badgesAtlas;

        [SerializeField]
        private SpriteAtlas _rankAtlas;

        [SerializeField]
        private SpriteAtlas _medalsAtlas;

        [SerializeField] 
        private SpriteAtlas _clanAtlas;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<IGameModeSpriteAtlas>().AsSingle<GameModeSpriteAtlas>().WithArguments(_gameModeAtlas);
            container.Bind<IBadgeAtlas>().AsSingle<BadgeAtlas>().WithArguments(_badgesAtlas);
            container.Bind<IRankAtlas>().AsSingle<RankAtlas>().WithArguments(_rankAtlas);
            // The game mode, badge and rank atlases are bound by interface, but medals and clan
            // atlases are bound by concrete class, so consumers must ask for MedalsAtlas and
            // ClanAtlas directly.
            container.Bind<MedalsAtlas>().AsSingle<MedalsAtlas>().WithArguments(_medalsAtlas);
            container.Bind<ClanAtlas>().AsSingle<ClanAtlas>().WithArguments(_clanAtlas);
        }
    }
}
