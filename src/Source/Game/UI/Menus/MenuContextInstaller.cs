/*
 * Registers the menu contexts and view models with the dependency-injection container. Each is
 * bound as a single instance, so every type that injects one of these interfaces or contexts gets
 * the same shared object. For example, both an armory screen and another screen that inject
 * ArmoryContext get the same instance.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.Menus.Lobby;
using Source.Game.UI.Menus.Lobby.EndRound;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Profile;
using Source.Game.UI.OmniMenu;

namespace Source.Game.UI.Menus
{
    public sealed class MenuContextInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.Bind<ArmoryContext>().AsSingle<ArmoryContext>();
            container.Bind<BountyCollectContext>().AsSingle<BountyCollectContext>();
            container.Bind<IEndRoundRewardsViewModel>().AsSingle<EndRoundRewardsViewModel>();
            container.Bind<IBountyCollectionViewModel>().AsSingle<BountyCollectionViewModel>();
            container.Bind<IDirectivesTrayViewModel>().AsSingle<DirectivesTrayViewModel>();
            container.Bind<IBlueprintCompleteContext>().AsSingle<BlueprintCompleteContext>();
            container.Bind<ILeaderboardContext>().AsSingle<LeaderboardContext>();
            container.Bind<ISeasonContext>().AsSingle<SeasonContext>();
            container.Bind<IProfileViewModel>().AsSingle<ProfileViewModel>();
        }
    }
}
