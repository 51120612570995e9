using UnityEngine;
using UnityEngine.U2D;

using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;

using Source.Game.Atlases;
using Source.Game.UI.OmniMenu;

namespace Source.Game.UI.CozyBar
{
    /// <summary>
    /// Installer that binds the Cozy Bar controller, view, and signals.
    /// </summary>
    public sealed class CozyBarInstaller : MonoInstaller
    {
        #region Fields

        [SerializeField]
        private CozyBarView _viewPrefab;

        [SerializeField]
        private SpriteAtlas _badgeAtlas;
        #endregion // Serialized Fields

        #region Installer

        /// <summary>
        /// Installer that binds dependencies for Cozy Bar
        /// </summary>
        /// <param name="container">Container to install bindings on</param>
        public override void InstallBindings(IContainer container)
        {
            // bind the expanded bar separately from the main view prefab
            CozyBarView mainBar = Object.Instantiate(_viewPrefab);
            // Second CozyBarView on the same instantiated object, used as the expanded bar. It
            // stays null when the prefab carries only one, and the controller then receives null
            // for it.
            CozyBarView expandedBar = null;
            var bars = mainBar.GetComponents<CozyBarView>();
            // add 2nd component
            if (bars.Length > 1)
            {
                expandedBar = bars[1];
            }

            // The bar outlives scene loads, matching the singleton controller that holds
            // references to it.
            Object.DontDestroyOnLoad(mainBar);

            // Constructor arguments are passed in order: main bar first, then expanded bar.
            container
                .Bind<CozyBarController>()
                .AsSingle<CozyBarController>()
                .WithArguments(new object[] { mainBar, expandedBar })
                .NonLazy();

            // bind badge atlas for profile bar
            container
                .Bind<IBadgeAtlas>()
                .AsSingle<BadgeAtlas>()
                .WithArguments(new object[] { _badgeAtlas });

            // bind the cozy bar signals
            container.BindSelf<CozyBarPressedSignal>();
            container.BindSelf<CoinFountainStartedSignal>();
            container.BindSelf<CoinFountainEndedSignal>();
            container.BindSelf<NavSelectedSignal>();
            container.BindSelf<OmniMenuStateSignal>();
        }

        #endregion // Installer
    }
}
