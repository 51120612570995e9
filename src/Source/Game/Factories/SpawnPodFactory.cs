using SBM.DependencyInjection.Factories;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Factories
{
    /// <summary>
    /// A pool factory for SpawnPod prefabs. It passes the prefab and an initial size, 10 by
    /// default, to MonoFactory.
    /// </summary>
    public sealed class SpawnPodFactory : MonoFactory<SpawnPod>
    {
        public SpawnPodFactory(SpawnPod prefab, int initialSize = 10) : base(prefab, initialSize)
        {

        }
    }
}
