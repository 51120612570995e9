/*
 * Registers the in-game menu's bindings with the dependency container. Scene objects assigned in
 * the inspector are bound as single instances of themselves or of their interfaces. The in-game
 * menu controller and the scoreboard controller are built by the container and marked NonLazy.
 * Each factory gets its prefab from here.
 */
using Source.Game.UI.InviteFriends;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Navigation;
using Source.Game.UI.Scoreboard;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.InGameMenu
{
	public sealed class InGameMenuInstaller : MonoInstaller
	{
		[SerializeField]
		private InGameMenuView _inGameMenuView;
		[SerializeField]
		private NavigationBar _navigationBar;
		[SerializeField]
		private ScoreboardHeaderView _scoreboardHeaderView;
		[SerializeField]
		private ScoreboardView _scoreboardContentView;
		[SerializeField]
		private EmojiMenu _emojiMenu;
		[SerializeField]
		private ScoreboardEntryView _scoreboardElementPrefab;
		/// <summary>
		/// Passed to ScoreboardEntryFactory together with the entry prefab. The default is 8.
		/// </summary>
		[SerializeField]
		private int _scoreboardElementPoolSize = 8;
		[SerializeField]
		private GameplaySettingsView _gameplaySettingsView;
		[SerializeField]
		private FriendInviteList _friendInviteList;
		[SerializeField]
		private FriendInviteEntry _friendInviteEntry;

		public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
		{
			container.Bind<GameplaySettingsView>().AsSingle<GameplaySettingsView>(_gameplaySettingsView);
			
			// The container builds InGameMenuController, filling its constructor arguments from
			// the bindings registered with it.
			container.Bind<IInGameMenuController>().AsSingle<InGameMenuController>().NonLazy();
			// The scoreboard content view is passed as an explicit argument, and the same view is
			// also bound as a single instance below.
			container.Bind<ScoreboardController>().AsSingle<ScoreboardController>().WithArguments(_scoreboardContentView).NonLazy();

			container.Bind<NavigationBarSignal>().AsSingle<NavigationBarSignal>();
			// This factory is built here from the prefab and pool size, then bound as the instance
			// behind the factory interface for scoreboard entries.
			var scoreboardEntryFactory = new ScoreboardEntryFactory(_scoreboardElementPrefab, _scoreboardElementPoolSize);
			container.Bind<SBM.DependencyInjection.Factories.IFactory<ScoreboardEntryView>>().AsSingle<ScoreboardEntryFactory>(scoreboardEntryFactory);
			container.Bind<ScoreboardHeaderView>().AsSingle<ScoreboardHeaderView>(_scoreboardHeaderView);
			container.Bind<ScoreboardView>().AsSingle<ScoreboardView>(_scoreboardContentView);
			container.Bind<IInGameMenuView>().AsSingle<InGameMenuView>(_inGameMenuView);
			container.Bind<INavigationBar>().AsSingle<NavigationBar>(_navigationBar);
			container.Bind<EmojiMenu>().AsSingle<EmojiMenu>(_emojiMenu);

			container.Bind<FriendInviteList>().AsSingle<FriendInviteList>(_friendInviteList);
			// The entry prefab and a fixed second argument are passed to the container-built
			// factory.
			container.Bind<FriendInviteEntryFactory>().AsSingle<FriendInviteEntryFactory>().WithArguments(_friendInviteEntry, 0);
		}
	}
}
