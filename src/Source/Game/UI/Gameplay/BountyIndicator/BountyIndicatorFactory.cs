/*
 * Pooled factory for bounty indicator objects, built from a prefab with an initial pool size.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Gameplay.BountyIndicator
{
    public sealed class BountyIndicatorFactory : MonoFactory<PlayerSeeker>
    {
        public BountyIndicatorFactory(PlayerSeeker prefab, int initialSize) 
            : base(prefab, initialSize)
        {
            
        }
    }
}
