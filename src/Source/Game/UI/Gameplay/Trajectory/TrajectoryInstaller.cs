namespace Source.Game.UI.Gameplay.Trajectory
{
    using SBM.DependencyInjection.Installers;
    using SBM.DependencyInjection.Containers;
    using UnityEngine;

    /// <summary>
    /// An installer designed to bind trajectory segments.
    /// </summary>
    public sealed class TrajectoryInstaller : MonoInstaller
    {
        /// <summary>
        /// The initial size of the trajectory pool.
        /// </summary>
        private const int PoolSize = 25;

        /// <summary>
        /// Trajectory segment prefab.
        /// </summary>
        [SerializeField]
        private TrajectorySegment _trajectoryPrefab = null;

        /// <summary>
        /// Reference to the root canvas.
        /// </summary>
        [SerializeField]
        private RectTransform _canvas = null;

        /// <summary>
        /// Installs the specific bindings for this installer.
        /// </summary>
        /// <param name="container">Container which is injected into..</param>
        public override void InstallBindings(IContainer container)
        {
            TrajectoryFactory trajectoryFactory = new TrajectoryFactory(_canvas, _trajectoryPrefab, PoolSize);

            container.Bind<TrajectoryFactory>().AsSingle(trajectoryFactory);
            container.Bind<ProjectileTrajectory>().AsSingle<ProjectileTrajectory>()
                .WithArguments(_canvas, _transform)
                .NonLazy();
        }
    }
}
