/*
 * MonoFactory for pooled ClanEntry rows, built from a given prefab and an initial size that
 * defaults to 10.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanEntryFactory : MonoFactory<ClanEntry>
    {
        public ClanEntryFactory(ClanEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
            
        }
    }
}
