/*
 * Binds the test scene's dependencies. The boot loader and the inspector-assigned test view models
 * and contexts are registered as singletons under the interfaces the menus request, so the menus
 * receive test data in place of live data. Most bindings are NonLazy and are built at install
 * time; BountyCollectContext and IBountyOpenContext are created only when first requested.
 */
using Source.Core.WebServices.Data;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.Menus.Clan;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Profile;
using Source.Game.UI.OmniMenu;
using UnityEngine;
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using Source.Game.UI.Menus.Lobby.EndRound;
using Source.Game.UI.Menus.Lobby;

namespace Source.Test.UI
{
    public class TestMenuInstaller : MonoInstaller
    {
        [SerializeField]
        private TestMenuBootLoader _menuTest;

        [SerializeField]
        private TestBountyOpenContext _bountyOpenContext;

        [SerializeField]
        private TestEndRoundRewardsViewModel _rewardsViewModel;

        [SerializeField]
        private TestBountyCollectionViewModel _bountyCollectionModel;

        [SerializeField]
        private TestDirectivesTrayViewModel _directivesTrayModel;

        [SerializeField]
        private TestBlueprintCompleteContext _blueprintCompleteContext;

        [SerializeField]
        private TestLeaderboardContext _leaderboardContext;

        [SerializeField]
        private TestSeasonContext _seasonContext;

        [SerializeField]
        private TestProfileViewModel _profileViewModel;

        [SerializeField]
        private LeaderboardPlayerEntry _leaderboardPlayerEntry;

        [SerializeField]
        private ClanEntry _leaderboardClanEntry;

		public override void InstallBindings(IContainer container)
		{
            // NonLazy makes the container build the boot loader eagerly, even though no binding
            // here depends on it.
            container.Bind<TestMenuBootLoader>().AsSingle(_menuTest).NonLazy();

            // No instance is passed, so the container constructs this one rather than taking a
            // scene object.
            container.Bind<BountyCollectContext>().AsSingle();

            container.Bind<IBountyOpenContext>().AsSingle(_bountyOpenContext);
            container.Bind<IEndRoundRewardsViewModel>().AsSingle(_rewardsViewModel).NonLazy();
            container.Bind<IBountyCollectionViewModel>().AsSingle(_bountyCollectionModel).NonLazy();
            container.Bind<IDirectivesTrayViewModel>().AsSingle(_directivesTrayModel).NonLazy();
            container.Bind<IBlueprintCompleteContext>().AsSingle(_blueprintCompleteContext).NonLazy();
            container.Bind<ILeaderboardContext>().AsSingle(_leaderboardContext).NonLazy();
            container.Bind<ISeasonContext>().AsSingle(_seasonContext).NonLazy();
            container.Bind<IProfileViewModel>().AsSingle(_profileViewModel).NonLazy();
            // Each factory receives the inspector prefab plus 0 as its constructor arguments.
            container.Bind<LeaderboardPlayerEntryFactory>().AsSingle().WithArguments(_leaderboardPlayerEntry, 0);
            container.Bind<ClanEntryFactory>().AsSingle().WithArguments(_leaderboardClanEntry, 0);
        }
	}
}
