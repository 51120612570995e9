using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Factories;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.Home.Play
{
    /// <summary>
    /// This installer gets called when we have transitioned into the Play Panel.
    /// It registers all the classes that the panel uses.
    /// </summary>
    public sealed class PlayPanelInstaller : MonoInstaller
    {
        /// <summary>
        /// Reference to button that will be spawned for each playlist
        /// </summary>
        [SerializeField]
        private PlaylistButton _buttonPrefab;

        /// <summary>
        /// Installs bindings of an installer
        /// </summary>
        /// <param name="container">Container to register bindings to</param>
        public override void InstallBindings(IContainer container)
        {
            // One factory instance is created per install, pre-sized to a pool of 10 buttons. The
            // same instance is bound below, so every consumer of IFactory<PlaylistButton> shares
            // this pool.
            PlaylistButtonFactory buttonFactory = new PlaylistButtonFactory(_buttonPrefab, initialSize : 10);

            // AsSingle gives every IPlayController request in this container the same
            // PlayController instance.
            container.Bind<IPlayController>().AsSingle<PlayController>();
            container.Bind<IFactory<PlaylistButton>>().AsSingle(buttonFactory);
        }
    }
}
