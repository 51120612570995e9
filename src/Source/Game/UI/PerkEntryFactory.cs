/*
 * Produces PerkEntry instances from a prefab through MonoFactory, with an initial size of 10 by
 * default.
 */
using SBM.DependencyInjection.Factories;
using Source.Game.UI.Menus.Armory;

namespace Source.Game.UI
{
	public sealed class PerkEntryFactory : MonoFactory<PerkEntry>
	{
		public PerkEntryFactory(PerkEntry prefab, int initialSize = 10) : base(prefab, initialSize)
		{
		}
	}
}
