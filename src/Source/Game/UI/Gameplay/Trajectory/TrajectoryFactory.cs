namespace Source.Game.UI.Gameplay.Trajectory
{
    using SBM.DependencyInjection.Factories;
    using UnityEngine;

    /// <summary>
    /// A factory used for spawning <c>TrajectorySegment</c>s.
    /// </summary>
    public sealed class TrajectoryFactory : MonoFactory<TrajectorySegment>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrajectoryFactory"/> class.
        /// </summary>
        /// <param name="canvasTransform">Root transform for the segments.</param>
        /// <param name="prefab">Prefab transform to spawn.</param>
        /// <param name="initialSize">Number of segments to create simultaneously.</param>
        public TrajectoryFactory(RectTransform canvasTransform, TrajectorySegment prefab, int initialSize = 80)
            : base(prefab, initialSize)
        {
        }

        /// <summary>
        /// Initializes the factory.
        /// </summary>
        public override void Initialize()
        {
            // Optimized version which skips the cast to IMonoPoolable;
            if (!ReferenceEquals(_prefab, null) && _objects != null)
            {
                for (int i = 0; i < _initialSize; i++)
                {
                    TrajectorySegment instance = Object.Instantiate<TrajectorySegment>(_prefab);
                    instance.Release();
                    _objects.Add(instance);
                }
            }

            _poolSize = _initialSize;
        }

        /// <summary>
        /// Spawns the specified object.
        /// </summary>
        /// <returns>An instance of the object.</returns>
        public override TrajectorySegment Spawn()
        {
            TrajectorySegment instance = base.Spawn();
            if (!ReferenceEquals(instance, null))
            {
                instance.Create();
            }

            return instance;
        }
    }
}
