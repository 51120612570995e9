using SBM.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Objects
{
    /// <summary>
    /// Poolable asset for anything which has a visual aspect.
    /// </summary>
    public abstract class PoolableVisualAsset : MonoPoolable
    {
        /// <summary>
        /// The renderer of this visual asset.
        /// </summary>
        [SerializeField] protected Renderer _renderer;

        /// <summary>
        /// Gets the visual asset's renderer.
        /// </summary>
        public Renderer Renderer => _renderer;
    }
}
