/*
 * Pools WeaponEntry instances cloned from one prefab, with an initial size of ten by default.
 */
using SBM.DependencyInjection.Factories;
using Source.Game.UI.Menus.Armory;

namespace Source.Game.UI
{
    public sealed class WeaponEntryFactory : MonoFactory<WeaponEntry>
    {
        public WeaponEntryFactory(WeaponEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
