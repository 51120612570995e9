/*
 * Binds the lobby result screen's scene views and a pooled scoreboard-entry factory into the
 * container. It then binds LobbyController as a non-lazy singleton, so the controller is created
 * at install time and receives these views through its constructor.
 */
using Source.Game.UI.Menus.Lobby;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Scoreboard
{
    /// <summary>
    /// Installs the bindings for the lobby result screen
    /// </summary>
    public sealed class LobbyInstaller : MonoInstaller
    {
        [SerializeField]
        private ScoreboardView _scoreboardContentView = default;

        [SerializeField]
        private ScoreboardEntryView _scoreboardElementPrefab = default;

        [SerializeField]
        private LobbyCareerSummaryView _lobbyCareerSummaryView = default;

        [SerializeField]
        private MapVoteView _mapVoteView = default;

        /// <summary>
        /// Pool size handed to the entry factory; defaults to 8.
        /// </summary>
        [SerializeField]
        private int _scoreboardElementPoolSize = 8;

        public override void InstallBindings(IContainer container)
        {
            // The factory is built from the inspector prefab and pool size, then bound as the
            // single IFactory for scoreboard entries.
            ScoreboardEntryFactory scoreboardEntryFactory = new ScoreboardEntryFactory(_scoreboardElementPrefab, _scoreboardElementPoolSize);

            container.Bind<SBM.DependencyInjection.Factories.IFactory<ScoreboardEntryView>>().AsSingle(scoreboardEntryFactory);
            container.Bind<ScoreboardView>().AsSingle(_scoreboardContentView);
            container.Bind<LobbyCareerSummaryView>().AsSingle(_lobbyCareerSummaryView);
            container.Bind<MapVoteView>().AsSingle(_mapVoteView);

            // NonLazy creates the controller during installation rather than on first request.
            container.Bind<LobbyController>().AsSingle().NonLazy();
        }

    }
}
