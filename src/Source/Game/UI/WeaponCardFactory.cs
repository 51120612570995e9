/*
 * Pools WeaponCard instances cloned from one prefab, with an initial size of ten by default.
 */
using SBM.DependencyInjection.Factories;
using Source.Game.Util;

namespace Source.Game.UI
{
    public sealed class WeaponCardFactory : MonoFactory<WeaponCard>
    {
        public WeaponCardFactory(WeaponCard prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
