using SBM.DependencyInjection.Factories;
using Source.Game.Objects;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Factories
{
    /// <summary>
    /// A pool factory for RagdollBlood prefabs. It adds nothing to MonoFactory apart from the
    /// prefab and an initial size, 10 by default.
    /// </summary>
    public sealed class RagdollBloodFactory : MonoFactory<RagdollBlood>
    {
        public RagdollBloodFactory(RagdollBlood prefab, int initialSize = 10) : base(prefab, initialSize)
        {

        }
    }
}
