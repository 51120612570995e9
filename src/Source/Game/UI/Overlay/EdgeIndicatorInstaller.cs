
using UnityEngine;

using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;

namespace Source.Game.UI.Overlay
{
    /// <summary>
    /// Installer for the EdgeIndictor (arrow) system.
    /// </summary>
    public sealed class EdgeIndicatorInstaller : MonoInstaller
    {
        #region Fields

        /// <summary>
        /// Prefab given to EdgeIndicatorFactory, which builds indicators that move around the edges
        /// of the canvas.
        /// </summary>
        [SerializeField]
        private EdgeIndicator _edgeIndicatorPrefab;

        [SerializeField]
        private RectTransform _canvas;

        [SerializeField]
        private Sprite _deathSprite;

        [SerializeField]
        private Sprite _pointerSprite;

        [SerializeField]
        private Sprite _shieldSprite;

        [SerializeField]
        private Sprite _healthSprite;

        [SerializeField]
        private Sprite _doubleDamageSprite;

        [SerializeField]
        private Sprite _invisibilitySprite;

        [SerializeField]
        private Sprite _bountySprite;

        /// <summary>
        /// The sprites and these flags are passed to EdgeIndicatorController positionally at bind
        /// time. Reordering the argument list changes which parameter receives each one.
        /// </summary>
        [SerializeField]
        private bool _showPlayers;

        [SerializeField]
        private bool _showDeath;

        [SerializeField]
        private bool _showPickups;

        [SerializeField]
        private bool _showBounty;

        #endregion // Fields

        #region Installer

        /// <summary>
        /// Installer class that instantiates and installs all of the edge indicator system prefabs and bindings.
        /// </summary>
        /// <param name="container">Dependency Container to install onto.</param>
        public override void InstallBindings(IContainer container)
        {
            // create factory for edge indicators which rotate around the edges of a UI Canvas.
            EdgeIndicatorFactory edgeIndicatorFactory = new EdgeIndicatorFactory(_edgeIndicatorPrefab);
            // Every consumer shares this one prebuilt factory. The controller bound next is marked
            // NonLazy instead of waiting for a first request.
            container.Bind<EdgeIndicatorFactory>().AsSingle<EdgeIndicatorFactory>(edgeIndicatorFactory);

            // Create an Edge Indicator Controller and pass it a reference to this transform.
            // This transform is used to cache the main Cameras transform.
            container.Bind<IEdgeIndicatorController>()
                .AsSingle<EdgeIndicatorController>(
                transform, 
                _canvas, 
                _deathSprite, 
                _pointerSprite, 
                _shieldSprite, 
                _healthSprite, 
                _doubleDamageSprite, 
                _invisibilitySprite, 
                _bountySprite, 
                _showPlayers, 
                _showDeath, 
                _showPickups, 
                _showBounty)
                .NonLazy();
        }

        #endregion // Installer
    }
}
