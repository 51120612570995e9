/*
 * Builds ModEntry instances from a prefab through MonoFactory, with an initial size of 10 unless
 * another is given.
 */
using SBM.DependencyInjection.Factories;
using Source.Game.UI.Menus.Armory;
using UnityEngine;

namespace Source.Game.UI
{
	public sealed class ModEntryFactory : MonoFactory<ModEntry>
	{
		#region Public Methods

		public ModEntryFactory(ModEntry prefab, int initialSize = 10) : base(prefab, initialSize) { }

		#endregion Public Methods
	}
}
