/*
 * Pools DamageNumber objects built from a prefab by handing the prefab and the starting pool size
 * to MonoFactory.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
    /// <summary>
    /// Generates damage numbers.
    /// </summary>
    public sealed class DamageNumberFactory : MonoFactory<DamageNumber>
    {
        public DamageNumberFactory(DamageNumber prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
