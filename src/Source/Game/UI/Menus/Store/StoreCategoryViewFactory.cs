/*
 * Creates pooled StoreCategoryView instances from a prefab and passes the prefab and an initial
 * size, 10 by default, to MonoFactory.
 */
using SBM.DependencyInjection.Factories;
using SBM.WebServices.Data;
using Source.Core.WebServices;
using Source.Game.Atlases;
using Source.Game.Data;
using UnityEngine;

namespace Source.Game.UI.Menus.Store
{
	public sealed class StoreCategoryViewFactory : MonoFactory<StoreCategoryView>
	{
		public StoreCategoryViewFactory(StoreCategoryView prefab, int initialSize = 10) : base(prefab, initialSize) { }
	}
}
