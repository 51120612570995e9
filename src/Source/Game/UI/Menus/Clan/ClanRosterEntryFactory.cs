/*
 * Factory that creates ClanRosterEntry instances from a prefab, with an initial size of 10 by
 * default.
 */
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanRosterEntryFactory : MonoFactory<ClanRosterEntry>
    {
        public ClanRosterEntryFactory(ClanRosterEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {

        }
    }
}
