using SBM.DependencyInjection.Factories;
using Source.Game.Objects;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Factories
{
    /// <summary>
    /// A pool factory for Gib3d prefabs. It passes the prefab and an initial size, 10 by default,
    /// to MonoFactory.
    /// </summary>
    public sealed class GibFactory : MonoFactory<Gib3d>
    {
        public GibFactory(Gib3d prefab, int initialSize = 10) : base(prefab, initialSize)
        {

        }
    }
}
